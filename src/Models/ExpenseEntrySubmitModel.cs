/*
 * Groups the fields for one expense entry to be submitted: date, amounts, description, report,
 * client, project, payment source, locale taxes and receipt. Nullable ids such as ExpenseId,
 * ReportId, ProjectId and LocaleId may be left empty, while ClientId and PaymentSourceId always
 * carry a value. The receipt can travel as an uploaded IFormFile or as a file name and path
 * string.
 */
using Microsoft.AspNetCore.Http;
using System;

namespace QuataTix.Models
{
    public class ExpenseEntrySubmitModel
    {
        public int? ExpenseId { get; set; }
        public DateTime ExpenseDate { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TotalOriginalAmount { get; set; }
        public decimal Kilometer { get; set; }
        public string Description { get; set; }
        public int? DetailId { get; set; }
        public int? ReportId { get; set; }
        public string ReportLabel { get; set; }
        public int ClientId { get; set; }
        public int? ProjectId { get; set; }
        public int PaymentSourceId { get; set; }
        public int? LocaleId { get; set; }
        public decimal? Hst { get; set; }
        public decimal? Localtax2 { get; set; }
        public decimal? Localtax3 { get; set; }
        public decimal? Localtax4 { get; set; }
        /// <summary>
        /// A byte rather than a bool, so it serializes as a number.
        /// </summary>
        public byte LocalTaxApplied { get; set; }
        public string FileReceipt { get; set; }
        public string FileReceiptPath { get; set; }
        public ExpenseTypeSimpleModel ExpenseType { get; set; }
        public IFormFile Receipt { get; set; }

    }
}
