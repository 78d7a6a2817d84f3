using System;
using System.Collections.Generic;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// A reason that can be given when an invoice is held.
    /// </summary>
    public class HeldTxt
    {
        public int ID { get; set; }
        public string ReasonTxt { get; set; }
    }
}
