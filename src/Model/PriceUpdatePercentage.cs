using System;
using System.Collections.Generic;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// A price-update code with the percentage applied to the prices of the templates that carry it.
    /// </summary>
    public class PriceUpdatePercentage
    {
        public int Id { get; set; }
        public string PriceUpdateCode { get; set; }
        public string Description { get; set; }
        public decimal Percentage { get; set; }
        public DateTime LastUpdateDate { get; set; }
        public byte[] Timestamp { get; set; }
    }
}
