/*
 * A serializable record of one invoice's posting result: whether it posted, status and error text,
 * invoice date, account reference, and its temporary and post numbers.
 */
using Microsoft.Reporting.WinForms;
using SOLVOVIO.Model;
using System;
using SOLVOVIO.View;
using System.Windows.Threading;
using System.Windows;
using System.Data.Entity;

namespace SOLVOVIO.ViewModel
{
    [Serializable]
    internal class PostReport
    {
        public bool Posted { get; set; }
        public string StatusText { get; set; }
        public string ErrorText { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string AccountRef { get; set; }
        public int TempNumber { get; set; }
        public int PostNumber { get; set; }
    }
}
