// Stand-in for the company's REST API + SignalR hub: the records the server keeps in memory
// (one Tenant per environment), and the shape of seed.json they are loaded from.
using QuataTix.Server.Wire;

namespace QuataTix.Server
{
    /// <summary>Thrown by the Store when it refuses a request; becomes {"message": ...} with the status code.</summary>
    public class StoreException : Exception
    {
        public int StatusCode { get; }

        public StoreException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }
    }

    /// <summary>Time-sheet status ids as the app uses them (PhoneMainPage.xaml.cs:294-296): open 1, closed 2, submitted 3.</summary>
    public static class SheetStatus
    {
        public const int Open = 1;
        public const int Closed = 2;
        public const int Submitted = 3;

        public static string Name(int statusId) =>
            statusId == Open ? "Open" : statusId == Closed ? "Closed" : statusId == Submitted ? "Submitted" : "Unknown";

        /// <summary>"open" | "submitted" | "closed" (the URL words) to the id; -1 if unknown.</summary>
        public static int FromWord(string word) =>
            (word ?? "").ToLowerInvariant() switch { "open" => Open, "submitted" => Submitted, "closed" => Closed, _ => -1 };
    }

    /// <summary>Expense report states, by the words the app puts in expenses/paged?type=.</summary>
    public static class ExpenseStatus
    {
        public const string Open = "open";
        public const string Submitted = "submitted";
        public const string Closed = "closed";
    }

    /// <summary>One environment (tenant): everything the server knows about it.</summary>
    public class Tenant
    {
        public string Name { get; set; }
        public List<Worker> Workers { get; set; } = new();
        public List<ClientModel> Clients { get; set; } = new();
        public List<Project> Projects { get; set; } = new();
        public List<OtherActivityModel> OtherActivities { get; set; } = new();
        public List<TimeSheetLocationReadModel> Locations { get; set; } = new();
        public List<ExpenseTypeModel> ExpenseTypes { get; set; } = new();
        public List<ExpenseLocaleModel> ExpenseLocales { get; set; } = new();
        public List<ExpensePaymentSourceModel> PaymentSources { get; set; } = new();
        public decimal KilometerRate { get; set; }
        public List<Notification> Notifications { get; set; } = new();
        public List<TimeSheet> TimeSheets { get; set; } = new();
        public List<CheckRecord> Checks { get; set; } = new();
        public List<ExpenseReport> ExpenseReports { get; set; } = new();
        /// <summary>SignalR connection ids currently connected to this environment's hub URL.</summary>
        public HashSet<string> HubConnections { get; } = new();
        /// <summary>E-mails for which workers/reset-password was asked.</summary>
        public List<string> PasswordResets { get; } = new();

        private int _nextId = 1000;
        /// <summary>Ids for new records of any kind in this environment (seeded records use smaller ids).</summary>
        public int NextId() => ++_nextId;
    }

    public class Worker
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool IsManager { get; set; }
        /// <summary>The manager's worker id (null for none); the manager's subordinates are the workers pointing at it.</summary>
        public int? ManagerId { get; set; }
        public bool IsAutoCheckIn { get; set; }
        public string Title { get; set; }
        public string Phone { get; set; }
        public double OfficeLatitude { get; set; }
        public double OfficeLongitude { get; set; }
        public double OfficeRadiusMeters { get; set; } = 150;
        /// <summary>Connection ids sent with deviceconnections/submit.</summary>
        public List<string> DeviceConnections { get; } = new();
        /// <summary>The positions sent with workers/gps, oldest first.</summary>
        public List<WorkerGpsSubmitModel> GpsLog { get; } = new();
    }

    public class Project
    {
        public int Id { get; set; }
        /// <summary>The project code shown by the app, e.g. "PRJ-0001".</summary>
        public string Code { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int AssignedToWorkerId { get; set; }
        public int CreatedByWorkerId { get; set; }
        public int Completion { get; set; }
        public int PriorityId { get; set; }
        public int ProjectStatusId { get; set; } = 1;
        public int Enabled { get; set; } = 1;
        public DateTime? Start { get; set; }
        public DateTime? DeadLine { get; set; }
        public DateTime Modified { get; set; }
        public bool IsAcknowledged { get; set; }
        public int ProjectTaskCount { get; set; }
        public int FilesCount { get; set; }
        public byte IsFixedCost { get; set; }
    }

    public class Notification
    {
        public int Id { get; set; }
        /// <summary>The worker the notification is for.</summary>
        public int WorkerId { get; set; }
        public int EventId { get; set; }
        public string EventName { get; set; } = "";
        public string SentBy { get; set; } = "";
        public int SentById { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Subject { get; set; } = "";
        public string Message { get; set; } = "";
        public string ObjectId { get; set; } = "";
        public bool IsAcknowledged { get; set; }
    }

    /// <summary>A worker's daily time sheet and its records.</summary>
    public class TimeSheet
    {
        public int Id { get; set; }
        public int WorkerId { get; set; }
        public DateTime Date { get; set; }
        /// <summary>Start/finish time of day; null = not set (sent as "").</summary>
        public TimeSpan? Started { get; set; }
        public TimeSpan? Finished { get; set; }
        public int TimeOffInHours { get; set; }
        public int TimeOffInMinutes { get; set; }
        public int StatusId { get; set; } = SheetStatus.Open;
        public List<TimeSheetRecord> Records { get; set; } = new();
    }

    public class TimeSheetRecord
    {
        public int Id { get; set; }
        /// <summary>A project id or an other-activity id.</summary>
        public int ProjectId { get; set; }
        public int ClientId { get; set; }
        public int DurationHours { get; set; }
        public int DurationMinutes { get; set; }
        public short IsComplimentary { get; set; }
        public string Description { get; set; } = "";
        public string WorkShift { get; set; } = "Regular Hours";
        public int DisplayOrder { get; set; }
    }

    /// <summary>A check-in or check-out.</summary>
    public class CheckRecord
    {
        public int Id { get; set; }
        public int WorkerId { get; set; }
        public DateTime Time { get; set; }
        public string Type { get; set; }
        public string SourceIp { get; set; }
        public string SourceApp { get; set; }
        public int? LocationId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class ExpenseReport
    {
        public int ReportId { get; set; }
        public int WorkerId { get; set; }
        public string Label { get; set; }
        public string Status { get; set; } = ExpenseStatus.Open;
        public DateTime Created { get; set; }
        public List<ExpenseEntry> Entries { get; set; } = new();
    }

    public class ExpenseEntry
    {
        public int Id { get; set; }
        public DateTime ExpenseDate { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TotalOriginalAmount { get; set; }
        public decimal Kilometer { get; set; }
        public string Description { get; set; } = "";
        public int ClientId { get; set; }
        public int? ProjectId { get; set; }
        public int PaymentSourceId { get; set; }
        public int? LocaleId { get; set; }
        public int ExpenseTypeId { get; set; }
        public decimal? Hst { get; set; }
        public decimal? Localtax2 { get; set; }
        public decimal? Localtax3 { get; set; }
        public decimal? Localtax4 { get; set; }
        public byte LocalTaxApplied { get; set; }
        /// <summary>Original file name of the receipt, null when none.</summary>
        public string FileReceipt { get; set; }
        /// <summary>Path under {env}/uploads/, relative (no leading slash), null when none.</summary>
        public string FileReceiptPath { get; set; }
    }

    // ---- seed.json ----
    // Dates in the seed are relative to the day the server starts, so the data always looks recent.

    public class SeedFile
    {
        public VersionReadModel Versions { get; set; }
        public List<SeedTenant> Environments { get; set; } = new();
    }

    public class SeedTenant
    {
        public string Name { get; set; }
        public List<Worker> Workers { get; set; } = new();
        public List<ClientModel> Clients { get; set; } = new();
        public List<SeedProject> Projects { get; set; } = new();
        public List<OtherActivityModel> OtherActivities { get; set; } = new();
        public List<TimeSheetLocationReadModel> Locations { get; set; } = new();
        public List<ExpenseTypeModel> ExpenseTypes { get; set; } = new();
        public List<ExpenseLocaleModel> ExpenseLocales { get; set; } = new();
        public List<ExpensePaymentSourceModel> PaymentSources { get; set; } = new();
        public decimal KilometerRate { get; set; }
        public List<SeedNotification> Notifications { get; set; } = new();
        public List<SeedTimeSheet> TimeSheets { get; set; } = new();
        public List<SeedExpenseReport> ExpenseReports { get; set; } = new();
    }

    public class SeedProject
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; } = "";
        public int AssignedToWorkerId { get; set; }
        public int Completion { get; set; }
        public int PriorityId { get; set; }
        public int? DeadlineInDays { get; set; }
        public int ModifiedDaysAgo { get; set; }
        public int ProjectTaskCount { get; set; }
        public int FilesCount { get; set; }
    }

    public class SeedNotification
    {
        public int Id { get; set; }
        public int WorkerId { get; set; }
        public int EventId { get; set; }
        public string EventName { get; set; }
        public int SentById { get; set; }
        public string SentBy { get; set; }
        public int MinutesAgo { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public string ObjectId { get; set; }
        public bool IsAcknowledged { get; set; }
    }

    public class SeedTimeSheet
    {
        public int Id { get; set; }
        public int WorkerId { get; set; }
        /// <summary>0 = this week, 1 = last week...; with Weekday 1 (Sunday) .. 7 (Saturday). Days that are not before today are skipped.</summary>
        public int WeeksAgo { get; set; }
        public int Weekday { get; set; }
        public string Started { get; set; }
        public string Finished { get; set; }
        public int TimeOffInHours { get; set; }
        public int TimeOffInMinutes { get; set; }
        public int StatusId { get; set; } = SheetStatus.Open;
        public List<TimeSheetRecord> Records { get; set; } = new();
    }

    public class SeedExpenseReport
    {
        public int ReportId { get; set; }
        public int WorkerId { get; set; }
        public string Label { get; set; }
        public string Status { get; set; } = ExpenseStatus.Open;
        public int CreatedDaysAgo { get; set; }
        public List<SeedExpenseEntry> Entries { get; set; } = new();
    }

    public class SeedExpenseEntry : ExpenseEntry
    {
        public int DaysAgo { get; set; }
    }
}
