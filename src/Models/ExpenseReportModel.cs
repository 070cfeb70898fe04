/*
 * Represents an expense report with its total, date range, worker and entries, and derives display
 * strings for title, amount, dates and entry count from them.
 */
using System;
using System.Collections.Generic;

namespace QuataTix.Models
{
    public class ExpenseReportModel
    {
        public int ReportId { get; set; }
        public string Label { get; set; }
        public string Title { get
            {
                return "ER-" + ReportId + ": " + Label;
            }
        }
        public decimal TotalAmount { get; set; }
        public string TotalAmountString { get 
            {
                // The "n" format follows the current culture with two decimals; for example,
                // 1234.5 becomes "$1,234.50" under an English culture.
                return "$" + String.Format("{0:n}", TotalAmount);
            } 
        } 
        public DateTime DateStart { get; set; }
        public DateTime DateEnd { get; set; }
        public string DateString {
            get
            {
                // Each date becomes an upper-cased abbreviated month name from the current
                // culture, a two-digit day and a four-digit year, joined by " - ".
                return DateStart.ToString("MMM dd, yyyy").ToUpper() + " - " + DateEnd.ToString("MMM dd, yyyy").ToUpper(); 
            }
        }
        public WorkerModel Worker { get; set; }
        public List<ExpenseEntryModel> Entries { get; set; }
        public string NumberOfEntries
        {
            get {
                // Throws when Entries is null, since no default list is assigned.
                return Entries.Count.ToString();
            }
        }
    }
}
