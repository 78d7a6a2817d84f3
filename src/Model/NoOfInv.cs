using System;
using System.Collections.Generic;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// A table of the database that the program keeps but does not read.
    /// </summary>
    public class NoOfInv
    {
        public int Id { get; set; }
    }
}
