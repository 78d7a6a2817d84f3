using System;
using System.Collections.Generic;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// A template line chosen for a price update before the update is applied.
    /// </summary>
    public class PriceUpdateSelect
    {
        public int PriceUpdateSelectid { get; set; }
        public int? updatenumber { get; set; }
        public int? templatenumber { get; set; }
        public string templatename { get; set; }
        public int? ItemNumber { get; set; }
        public string productcode { get; set; }
        public double? oldprice { get; set; }
        public double? newprice { get; set; }
        public DateTime? updateeffectivedate { get; set; }
        public string customername { get; set; }
        public string accountid { get; set; }
        public bool selected { get; set; }
    }
}
