using System;
using System.Collections.Generic;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// A module code that template lines can name.
    /// </summary>
    public class Module
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public byte[] Timestamp { get; set; }
    }
}
