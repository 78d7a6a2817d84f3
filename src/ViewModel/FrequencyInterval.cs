/*
 * Moves a date by a number of billing periods, recognising each period by a long name or a short
 * code such as "Quarterly" or "q". Defining DEBUG here keeps the Debug.Assert for unknown names
 * compiled in every build.
 */
#define DEBUG

using System.Diagnostics;
using System;

namespace SOLVOVIO.ViewModel
{
    public class FrequencyInterval
    {
        public static DateTime AddInterval(DateTime fromDate, string freqName, int intervals)
        {
            if (freqName == "Quarterly" || freqName == "q") // from SDO
                return fromDate.AddMonths(intervals * 3);
            
            if (freqName == "Weekly" || freqName == "ww") // from SDO
                return fromDate.AddDays((intervals * 7));
            
            // AddMonths clamps to the month's last day: 31 January plus one month gives 28 or 29
            // February.
            if (freqName == "Monthly" || freqName == "m") // from SDO
                return fromDate.AddMonths(intervals);

            if (freqName == "Six Months" || freqName == "6m") // from SDO
                return fromDate.AddMonths(intervals * 6);

            // Year-based periods stop at year 9999. From 2020 with 8000 intervals the year would
            // be 10020, so the result keeps the day and month in 9999, built as a day/month/year
            // string parsed with the current culture.
            if (freqName == "Yearly" || freqName == "yyyy") // from SDO
                if (fromDate.Year + intervals > 9999)
                    return Convert.ToDateTime(fromDate.Day + "/" + fromDate.Month + "/" + 9999);
                else
                    return fromDate.AddYears(intervals);

            if (freqName == "Two Years" || freqName == "2y") // from SDO
                if (fromDate.Year + (intervals * 2) > 9999)
                    return Convert.ToDateTime(fromDate.Day + "/" + fromDate.Month + "/" + 9999);
                else
                    return fromDate.AddYears(intervals * 2);
            
            if (freqName == "Three Years" || freqName == "3y") // from SDO
                if (fromDate.Year + (intervals * 3) > 9999)
                    return Convert.ToDateTime(fromDate.Day + "/" + fromDate.Month + "/" + 9999);
                else
                    return fromDate.AddYears(intervals * 3);
            
            if (freqName == "Fortnightly" || freqName == "2w") // from SDO
                return fromDate.AddDays((intervals * 14));
            
            // An unknown name fails the assert and returns the default DateTime, 1 January 0001.
            Debug.Assert(false, "Invalid frequency passed to DateAddFreqInterval");
            return new DateTime();
        }
    }
}
