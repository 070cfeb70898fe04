// Stand-in for the company's REST API + SignalR hub: expense reports, their entries (receipts),
// the expense lists (types, locales, payment sources) and the kilometre rate.
using System.Globalization;
using QuataTix.Server.Wire;

namespace QuataTix.Server
{
    /// <summary>The multipart body of POST expenses, POST/PUT expenses/entry: text fields by name, and the receipt file.</summary>
    public class ExpenseForm
    {
        public Dictionary<string, string> Fields { get; } = new(StringComparer.OrdinalIgnoreCase);
        public byte[] Receipt { get; set; }
        public string ReceiptFileName { get; set; }

        public string this[string name] => Fields.TryGetValue(name, out var v) ? v : null;
    }

    public partial class Store
    {
        public List<ExpenseTypeModel> ExpenseTypes(Caller c)
        {
            lock (Sync)
            {
                return c.Tenant.ExpenseTypes.ToList();
            }
        }

        public List<ExpenseLocaleModel> ExpenseLocales(Caller c)
        {
            lock (Sync)
            {
                return c.Tenant.ExpenseLocales.ToList();
            }
        }

        public List<ExpensePaymentSourceModel> PaymentSources(Caller c)
        {
            lock (Sync)
            {
                return c.Tenant.PaymentSources.ToList();
            }
        }

        public decimal KilometerRate(Caller c)
        {
            lock (Sync)
            {
                return c.Tenant.KilometerRate;
            }
        }

        /// <summary>For tests: a worker's expense reports (live objects; take Sync).</summary>
        public List<ExpenseReport> ExpenseReportsOf(string env, int workerId)
        {
            lock (Sync)
            {
                return GetTenant(env).ExpenseReports.Where(r => r.WorkerId == workerId).OrderByDescending(r => r.ReportId).ToList();
            }
        }

        /// <summary>
        /// expenses/paged?type=open|submitted|closed&amp;pageSize&amp;page&amp;sortReceiptsAscending: the caller's reports
        /// of that state, newest report first; entries by expense date (newest first unless sortReceiptsAscending).
        /// </summary>
        public List<ExpenseReportModel> PagedExpenseReports(Caller c, string type, int pageSize, int page, bool receiptsAscending)
        {
            lock (Sync)
            {
                var status = (type ?? "").Trim().ToLowerInvariant();
                if (status != ExpenseStatus.Open && status != ExpenseStatus.Submitted && status != ExpenseStatus.Closed)
                {
                    throw new StoreException(400, "Unknown expense type (open, submitted or closed)");
                }
                var q = c.Tenant.ExpenseReports.Where(r => r.WorkerId == c.Worker.Id && r.Status == status)
                    .OrderByDescending(r => r.Created).ThenByDescending(r => r.ReportId);
                return Page(q, page, pageSize).Select(r => ToModel(c.Tenant, r, receiptsAscending)).ToList();
            }
        }

        /// <summary>Totals from the entries; DateStart/DateEnd = first/last expense date (the creation day when empty).</summary>
        private static ExpenseReportModel ToModel(Tenant t, ExpenseReport r, bool receiptsAscending)
        {
            var worker = t.Workers.FirstOrDefault(w => w.Id == r.WorkerId);
            var entries = receiptsAscending ? r.Entries.OrderBy(e => e.ExpenseDate).ThenBy(e => e.Id) : r.Entries.OrderByDescending(e => e.ExpenseDate).ThenByDescending(e => e.Id);
            return new ExpenseReportModel
            {
                ReportId = r.ReportId,
                Label = r.Label ?? "",
                TotalAmount = r.Entries.Sum(e => e.TotalAmount),
                DateStart = r.Entries.Count > 0 ? r.Entries.Min(e => e.ExpenseDate) : r.Created.Date,
                DateEnd = r.Entries.Count > 0 ? r.Entries.Max(e => e.ExpenseDate) : r.Created.Date,
                Worker = new WorkerModel { Id = r.WorkerId, Name = worker?.Name ?? "", Email = worker?.Email ?? "" },
                Entries = entries.Select(e => new ExpenseEntryModel
                {
                    Id = e.Id,
                    ReportId = r.ReportId,
                    ExpenseDate = e.ExpenseDate,
                    TotalAmount = e.TotalAmount,
                    Kilometer = e.Kilometer,
                    Description = e.Description ?? "",
                    Client = t.Clients.Where(x => x.Id == e.ClientId).Select(x => new ClientModel { Id = x.Id, Name = x.Name }).FirstOrDefault()
                        ?? new ClientModel { Id = e.ClientId, Name = "" },
                    ExpenseType = SimpleType(t, e.ExpenseTypeId),
                }).ToList(),
            };
        }

        private static ExpenseTypeSimpleModel SimpleType(Tenant t, int typeId) =>
            t.ExpenseTypes.Where(x => x.Id == typeId).Select(x => new ExpenseTypeSimpleModel { Id = x.Id, Name = x.Name, Enabled = x.Enabled }).FirstOrDefault()
            ?? new ExpenseTypeSimpleModel { Id = typeId, Name = "", Enabled = 0 };

        /// <summary>expenses/{id}: one of the caller's entries, as the app's ExpenseEntrySubmitModel.</summary>
        public ExpenseEntrySubmitModel GetExpense(Caller c, int expenseId)
        {
            lock (Sync)
            {
                var (report, e) = FindEntry(c, expenseId);
                return new ExpenseEntrySubmitModel
                {
                    ExpenseId = e.Id,
                    ExpenseDate = e.ExpenseDate,
                    TotalAmount = e.TotalAmount,
                    TotalOriginalAmount = e.TotalOriginalAmount,
                    Kilometer = e.Kilometer,
                    Description = e.Description ?? "",
                    DetailId = null,
                    ReportId = report.ReportId,
                    ReportLabel = report.Label ?? "",
                    ClientId = e.ClientId,
                    ProjectId = e.ProjectId,
                    PaymentSourceId = e.PaymentSourceId,
                    LocaleId = e.LocaleId,
                    Hst = e.Hst,
                    Localtax2 = e.Localtax2,
                    Localtax3 = e.Localtax3,
                    Localtax4 = e.Localtax4,
                    LocalTaxApplied = e.LocalTaxApplied,
                    FileReceipt = e.FileReceipt,
                    FileReceiptPath = e.FileReceiptPath,
                    ExpenseType = SimpleType(c.Tenant, e.ExpenseTypeId),
                };
            }
        }

        private static (ExpenseReport, ExpenseEntry) FindEntry(Caller c, int expenseId)
        {
            foreach (var r in c.Tenant.ExpenseReports.Where(r => r.WorkerId == c.Worker.Id))
            {
                var e = r.Entries.FirstOrDefault(x => x.Id == expenseId);
                if (e != null)
                {
                    return (r, e);
                }
            }
            throw new StoreException(404, "Unknown expense");
        }

        /// <summary>POST expenses: a new open report labelled reportLabel, holding the entry.</summary>
        public ExpenseEntry CreateExpenseReport(Caller c, ExpenseForm form)
        {
            lock (Sync)
            {
                var label = form["reportLabel"]?.Trim();
                if (string.IsNullOrEmpty(label))
                {
                    throw new StoreException(400, "Report label is required");
                }
                var entry = new ExpenseEntry { Id = c.Tenant.NextId() };
                ApplyExpense(c, entry, form);
                var report = new ExpenseReport { ReportId = c.Tenant.NextId(), WorkerId = c.Worker.Id, Label = label, Created = Now };
                report.Entries.Add(entry);
                c.Tenant.ExpenseReports.Add(report);
                SaveReceipt(c, entry, form);
                return entry;
            }
        }

        /// <summary>POST expenses/entry: a new entry in the caller's open report reportId.</summary>
        public ExpenseEntry AddExpenseEntry(Caller c, ExpenseForm form)
        {
            lock (Sync)
            {
                var report = OpenReport(c, form["reportId"]);
                var entry = new ExpenseEntry { Id = c.Tenant.NextId() };
                ApplyExpense(c, entry, form);
                report.Entries.Add(entry);
                SaveReceipt(c, entry, form);
                return entry;
            }
        }

        /// <summary>PUT expenses/entry: changes the caller's entry expenseId (its report must be open); reportId may move it to another open report; no receipt keeps the old one.</summary>
        public ExpenseEntry UpdateExpenseEntry(Caller c, ExpenseForm form)
        {
            lock (Sync)
            {
                if (!int.TryParse(form["expenseId"], NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
                {
                    throw new StoreException(400, "expenseId is required");
                }
                var (report, entry) = FindEntry(c, id);
                RequireOpen(report);
                var target = string.IsNullOrWhiteSpace(form["reportId"]) ? report : OpenReport(c, form["reportId"]);
                var updated = new ExpenseEntry { Id = entry.Id, FileReceipt = entry.FileReceipt, FileReceiptPath = entry.FileReceiptPath };
                ApplyExpense(c, updated, form);
                report.Entries[report.Entries.IndexOf(entry)] = updated;
                if (target != report)
                {
                    report.Entries.Remove(updated);
                    target.Entries.Add(updated);
                }
                SaveReceipt(c, updated, form);
                return updated;
            }
        }

        /// <summary>expenses/submit-for-approval/{reportId}: the caller's open report with at least one entry becomes submitted.</summary>
        public void SubmitExpenseReport(Caller c, int reportId)
        {
            lock (Sync)
            {
                var report = c.Tenant.ExpenseReports.FirstOrDefault(r => r.ReportId == reportId && r.WorkerId == c.Worker.Id)
                    ?? throw new StoreException(404, "Unknown expense report");
                RequireOpen(report);
                if (report.Entries.Count == 0)
                {
                    throw new StoreException(400, "The expense report has no entries");
                }
                report.Status = ExpenseStatus.Submitted;
                if (c.Worker.ManagerId.HasValue)
                {
                    AddNotification(c.Tenant.Name, c.Worker.ManagerId.Value, $"Expenses submitted: ER-{report.ReportId}",
                        $"{c.Worker.Name} submitted the expense report ER-{report.ReportId}: {report.Label} for approval.", "Expenses Submitted", 4, c.Worker.Name, c.Worker.Id, report.ReportId.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        private ExpenseReport OpenReport(Caller c, string reportIdText)
        {
            if (!int.TryParse(reportIdText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var reportId))
            {
                throw new StoreException(400, "reportId is required");
            }
            var report = c.Tenant.ExpenseReports.FirstOrDefault(r => r.ReportId == reportId && r.WorkerId == c.Worker.Id)
                ?? throw new StoreException(404, "Unknown expense report");
            RequireOpen(report);
            return report;
        }

        private static void RequireOpen(ExpenseReport report)
        {
            if (report.Status != ExpenseStatus.Open)
            {
                throw new StoreException(400, $"The expense report ER-{report.ReportId} is {report.Status} and can no longer be changed");
            }
        }

        /// <summary>
        /// The fields of B.3: expenseDate, totalAmount, clientId, paymentSourceId, expenseType[id] required and known;
        /// kilometer, description, localTaxApplied, localeId (default: the home locale), totalOriginalAmount, projectId (0 = none),
        /// hst, localtax2-4 optional. "Kilometres" with no amount: kilometer x rate.
        /// </summary>
        private static void ApplyExpense(Caller c, ExpenseEntry e, ExpenseForm f)
        {
            var t = c.Tenant;
            e.ExpenseDate = Lenient.ClientDate(f["expenseDate"], "expenseDate").Date;
            e.ClientId = RequiredId(f["clientId"], "clientId", id => t.Clients.Any(x => x.Id == id), "client");
            e.PaymentSourceId = RequiredId(f["paymentSourceId"], "paymentSourceId", id => t.PaymentSources.Any(x => x.Id == id), "payment source");
            e.ExpenseTypeId = RequiredId(f["expenseType[id]"] ?? f["expenseTypeId"], "expenseType[id]", id => t.ExpenseTypes.Any(x => x.Id == id), "expense type");
            var type = t.ExpenseTypes.First(x => x.Id == e.ExpenseTypeId);
            e.Kilometer = Lenient.Decimal(f["kilometer"], "kilometer") ?? 0;
            var amount = Lenient.Decimal(f["totalAmount"], "totalAmount");
            if (amount == null && type.Name == "Kilometres")
            {
                amount = Math.Round(e.Kilometer * t.KilometerRate, 2);
            }
            e.TotalAmount = amount ?? throw new StoreException(400, "totalAmount is required");
            e.Description = f["description"] ?? "";
            e.LocalTaxApplied = (byte)(f["localTaxApplied"]?.Trim() == "1" ? 1 : 0);
            var projectId = Lenient.Int(f["projectId"], "projectId") ?? 0;
            if (projectId != 0 && !t.Projects.Any(p => p.Id == projectId))
            {
                throw new StoreException(400, "Unknown project");
            }
            e.ProjectId = projectId == 0 ? null : projectId;
            var localeId = Lenient.Int(f["localeId"], "localeId");
            if (localeId.HasValue && !t.ExpenseLocales.Any(l => l.Id == localeId))
            {
                throw new StoreException(400, "Unknown locale");
            }
            e.LocaleId = localeId ?? t.ExpenseLocales.FirstOrDefault(l => l.IsHomeLocale == 1)?.Id;
            e.TotalOriginalAmount = Lenient.Decimal(f["totalOriginalAmount"], "totalOriginalAmount") ?? e.TotalAmount;
            e.Hst = Lenient.Decimal(f["hst"], "hst");
            e.Localtax2 = Lenient.Decimal(f["localtax2"], "localtax2");
            e.Localtax3 = Lenient.Decimal(f["localtax3"], "localtax3");
            e.Localtax4 = Lenient.Decimal(f["localtax4"], "localtax4");
        }

        private static int RequiredId(string text, string field, Func<int, bool> exists, string what)
        {
            var id = Lenient.Int(text, field) ?? throw new StoreException(400, $"{field} is required");
            if (!exists(id))
            {
                throw new StoreException(400, $"Unknown {what}");
            }
            return id;
        }

        /// <summary>Writes the receipt to {UploadsDir}/{env}/receipts/{entry id}-{n}{ext}; FileReceiptPath is relative.</summary>
        private void SaveReceipt(Caller c, ExpenseEntry e, ExpenseForm f)
        {
            if (f.Receipt == null || f.Receipt.Length == 0)
            {
                return;
            }
            var name = Path.GetFileName(string.IsNullOrWhiteSpace(f.ReceiptFileName) ? "Receipt.jpg" : f.ReceiptFileName.Trim());
            var ext = Path.GetExtension(name);
            if (string.IsNullOrEmpty(ext) || ext.Length > 6 || ext.Any(ch => !char.IsLetterOrDigit(ch) && ch != '.'))
            {
                ext = ".jpg";
            }
            var relative = $"receipts/{e.Id}-{Guid.NewGuid():N}{ext.ToLowerInvariant()}";
            var full = Path.Combine(UploadsDir, c.Tenant.Name.ToLowerInvariant(), relative);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllBytes(full, f.Receipt);
            e.FileReceipt = name;
            e.FileReceiptPath = relative;
        }

        /// <summary>The file behind {env}/uploads/{path}, or null (no escaping the environment's folder).</summary>
        public string UploadFile(string env, string relativePath)
        {
            var tenant = FindTenant(env);
            if (tenant == null || string.IsNullOrEmpty(relativePath))
            {
                return null;
            }
            var root = Path.GetFullPath(Path.Combine(UploadsDir, tenant.Name.ToLowerInvariant()));
            var full = Path.GetFullPath(Path.Combine(root, relativePath));
            return full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(full) ? full : null;
        }
    }
}
