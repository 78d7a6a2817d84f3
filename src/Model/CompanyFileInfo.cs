/*
 * Holds a company file's name, version and path as plain strings.
 */
using System;

namespace SOLVOVIO.Model
{
    public class CompanyFileInfo
    {
        public string Name { get; set; }
        public string Version { get; set; } 
        public string Path { get; set; }
    }
}
