using System;
using System.Collections.Generic;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// A billing frequency: its display name and the short code that FrequencyInterval steps by.
    /// </summary>
    public class Frequency
    {
        public int FrequencyNo { get; set; }
        public string FrequencyName { get; set; }
        public string FrequencyCode { get; set; }
    }
}
