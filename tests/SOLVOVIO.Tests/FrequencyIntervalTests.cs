/*
 * Checks how a frequency, given either by its display name or by its short code, moves a date on
 * by a number of intervals, and that year-based steps stop at year 9999 instead of leaving the
 * range of DateTime.
 */
using System;
using System.Globalization;
using System.Threading;
using SOLVOVIO.ViewModel;
using Xunit;

namespace SOLVOVIO.Tests
{
    public class FrequencyIntervalTests
    {
        /// <summary>
        /// A month-end start shows day clamping: a monthly step from 31 January 2024 lands on 29
        /// February, since 2024 is a leap year, and a quarterly step lands on 30 April.
        /// </summary>
        static readonly DateTime Start = new DateTime(2024, 1, 31);

        [Theory]
        [InlineData("Weekly", "ww", 2024, 2, 7)]
        [InlineData("Fortnightly", "2w", 2024, 2, 14)]
        [InlineData("Monthly", "m", 2024, 2, 29)]
        [InlineData("Quarterly", "q", 2024, 4, 30)]
        [InlineData("Six Months", "6m", 2024, 7, 31)]
        [InlineData("Yearly", "yyyy", 2025, 1, 31)]
        [InlineData("Two Years", "2y", 2026, 1, 31)]
        [InlineData("Three Years", "3y", 2027, 1, 31)]
        public void NameAndCodeStepOneInterval(string name, string code, int year, int month, int day)
        {
            var expected = new DateTime(year, month, day);
            Assert.Equal(expected, FrequencyInterval.AddInterval(Start, name, 1));
            // The name and the code must give the same date, so the two spellings of each
            // frequency stay interchangeable.
            Assert.Equal(expected, FrequencyInterval.AddInterval(Start, code, 1));
        }

        [Fact]
        public void YearsPast9999AreCappedToThatYear()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The culture is fixed for the call and restored in finally, so the tests that run
            // after this one keep their own culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                var from = new DateTime(9998, 3, 15);
                // Five years from 9998 would be 10003, past the last year DateTime can hold, so
                // the year stops at 9999 and the month and day are kept.
                Assert.Equal(new DateTime(9999, 3, 15), FrequencyInterval.AddInterval(from, "Yearly", 5));
                Assert.Equal(new DateTime(9999, 3, 15), FrequencyInterval.AddInterval(from, "2y", 1));
                Assert.Equal(new DateTime(9999, 3, 15), FrequencyInterval.AddInterval(from, "3y", 1));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
