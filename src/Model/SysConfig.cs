/*
 * Plain settings record: a data path string, two nullable short day counts, two upgrade strings
 * and an integer ID.
 */
namespace SOLVOVIO.Model
{
    using System;
    
    public class SysConfig
    {
    
        public string SageDataPath { get; set; }
        public Nullable<short> FOCDays { get; set; }
        public Nullable<short> DeadlineDays { get; set; }
        public string UpgradeProgram { get; set; }
        public string UpgradeIni { get; set; }
        public int ID { get; set; }
    }
}
