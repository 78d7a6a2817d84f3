using System;
using System.Collections.Generic;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// An earlier percentage of a price-update code, kept when the percentage changes.
    /// </summary>
    public class PriceUpdatePercentageHistory
    {
        public int Id { get; set; }
        public string PriceUpdateCode { get; set; }
        public string Description { get; set; }
        public decimal Percentage { get; set; }
        public DateTime LastUpdateDate { get; set; }
    }
}
