using System;
using System.Collections.Generic;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// A table of the database that the program keeps but does not read.
    /// </summary>
    public class GroupTemp
    {
        public int Id { get; set; }
    }
}
