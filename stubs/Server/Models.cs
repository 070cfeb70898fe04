// Stand-in for the company's REST API + SignalR hub: the JSON shapes on the wire.
// Names and types follow the app's models (src/Models/**), PascalCase. They live in
// their own namespace so that tests importing both the app's QuataTix.Models and QuataTix.Server see no clash.
namespace QuataTix.Server.Wire
{
    // ---- requests (app -> server) ----

    public class LoginRequest
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class ResetPasswordRequest
    {
        public string Email { get; set; }
    }

    public class DeviceConnectionModel
    {
        public string ConnectionId { get; set; }
        public bool IsConnected { get; set; }
    }

    public class PaginationModel
    {
        public bool IsAscending { get; set; }
        public int PageSize { get; set; }
        public int Page { get; set; }
        public string Search { get; set; }
    }

    public class NotificationPostRequestFiltersModel
    {
        public int WorkerId { get; set; }
        public int? ModuleId { get; set; }
        public int? EventId { get; set; }
        public int? SentById { get; set; }
        public int IsAcknowledged { get; set; }
        public DateTime? DateRangeFrom { get; set; }
        public DateTime? DateRangeTo { get; set; }
    }

    public class NotificationPostRequestModel
    {
        public PaginationModel Pagination { get; set; }
        public NotificationPostRequestFiltersModel Filters { get; set; }
    }

    public class NotificationSubmitAcknowledgementModel
    {
        public int AcknowledgementId { get; set; }
        public bool IsAcknowledged { get; set; }
        public int? DeviceTypeId { get; set; }
    }

    public class ProjectSubmitModel
    {
        public int Id { get; set; }
        public string ProjectId { get; set; }
        public int ClientId { get; set; }
        public int AssignedToWorkerId { get; set; }
        public int? AssignedToWorkerEnvironmentId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int? Completion { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? Deadline { get; set; }
        public int Enabled { get; set; }
        public int Priority { get; set; }
        public DateTime? CheckedAt { get; set; }
        public DateTime? ReviewedAt { get; set; }
        public string ForeignSystemRecordId { get; set; }
        public int? ForeignSystemRecordNumber { get; set; }
        public int? ForeignSystemConnectionId { get; set; }
        public byte IsFixedCost { get; set; }
    }

    public class TimeSheetListSubmitModel
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public string Started { get; set; }
        public string Finished { get; set; }
        public int TimeOffInHours { get; set; }
        public int TimeOffInMinutes { get; set; }
    }

    public class TimeSheetRecordSubmitModel
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public int ClientId { get; set; }
        public int DurationHours { get; set; }
        public int DurationMinutes { get; set; }
        public short IsComplimentary { get; set; }
        public string Description { get; set; }
        public DateTime? TimeAttendanceDate { get; set; }
        public string WorkShift { get; set; }
    }

    public class TimeSheetCheckSubmitModel
    {
        public int Id { get; set; }
        public int WorkerId { get; set; }
        public string Type { get; set; }
        public string SourceIp { get; set; }
        public string SourceApp { get; set; }
        public int? LocationId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class FilterModel
    {
        public string Name { get; set; }
        public List<string> Values { get; set; }
    }

    public class ReadModel
    {
        public List<FilterModel> Filters { get; set; }
    }

    public class WorkerGpsSubmitModel
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string SourceIp { get; set; }
        public string SourceApp { get; set; }
        public bool IsManual { get; set; }
    }

    // ---- responses (server -> app) ----

    public class AuthenticationResponse
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string Token { get; set; }
        public string Name { get; set; }
        public bool IsManager { get; set; }
        public DateTime TokenExpirationDate { get; set; }
    }

    public class VersionReadModel
    {
        public string MobileVersionAndroid { get; set; }
        public string MobileVersionIos { get; set; }
    }

    public class ClientModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class OtherActivityModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class SimpleProjectModel
    {
        public int Id { get; set; }
        public string ProjectName { get; set; }
    }

    public class ProjectModel
    {
        public int Id { get; set; }
        public string ProjectId { get; set; }
        public int? ClientId { get; set; }
        public string ProjectName { get; set; }
        public bool IsAcknowledged { get; set; }
        public string AssignedToWorkerName { get; set; }
        public DateTime? DeadLine { get; set; }
        public int ProjectTaskCount { get; set; }
        public int ProjectWorkerCount { get; set; }
        public int PriorityId { get; set; }
        public int ProjectStatusId { get; set; }
        public int TimeAttendanceDetailsMinuteTotal { get; set; }
        public int Completion { get; set; }
        public DateTime Modified { get; set; }
        public int FilesCount { get; set; }
        public string PriorityColor { get; set; }
        public string PriorityTextColor { get; set; }
        public string Description { get; set; }
        public int Enabled { get; set; }
        public int AssignedToWorkerId { get; set; }
    }

    public class NotificationModel
    {
        public int Id { get; set; }
        public int EventId { get; set; }
        public string SentBy { get; set; }
        public int SentById { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public string ObjectId { get; set; }
        public bool IsAcknowledged { get; set; }
        public string EventName { get; set; }
    }

    public class TimeSheetLocationReadModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class TimeSheetCheckReadModel
    {
        public int Id { get; set; }
        public int WorkerId { get; set; }
        public string Type { get; set; }
        public string SourceIp { get; set; }
        public string SourceApp { get; set; }
        public int? LocationId { get; set; }
        public TimeSheetLocationReadModel Location { get; set; }
    }

    public class TimeSheetCheckInOutReadModel
    {
        public TimeSheetCheckReadModel CheckIn { get; set; }
        public TimeSheetCheckReadModel CheckOut { get; set; }
    }

    public class TimeSheetDetailListModel
    {
        public int Id { get; set; }
        public int TimeAttendanceId { get; set; }
        public int? ClientId { get; set; }
        public string ClientName { get; set; }
        public int ProjectId { get; set; }
        public string ProjectUniqueId { get; set; }
        public string ProjectName { get; set; }
        public int? ProjectTaskId { get; set; }
        public string ProjectTaskName { get; set; }
        public int? ServiceId { get; set; }
        public string ServiceName { get; set; }
        public int? ServiceTaskId { get; set; }
        public string ServiceTaskName { get; set; }
        public int TimeSpentInHours { get; set; }
        public int TimeSpentInMin { get; set; }
        public string DescriptionOfActivities { get; set; }
        public short ComplimentaryWork { get; set; }
        public string WorkShift { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class TimeSheetListModel
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public string TimeStarted { get; set; }
        public string TimeFinished { get; set; }
        public int BillableTimeInHours { get; set; }
        public int BillableTimeInMinutes { get; set; }
        public int TotalBillableTimeInMinutes { get; set; }
        public int TimeOffInHours { get; set; }
        public int TimeOffInMinutes { get; set; }
        public int TotalTimeOffInMinutes { get; set; }
        public int TotalAllocatedTimeInMinutes { get; set; }
        public int WeekNumber { get; set; }
        public List<TimeSheetDetailListModel> TimeSheetDetails { get; set; }
        public int StatusId { get; set; }
        public string Status { get; set; }
    }

    public class TimeSheetPaginationReadModel
    {
        public int Total { get; set; }
        public List<TimeSheetListModel> Data { get; set; }
    }

    public class TimeSheetWeekReadModel
    {
        public int WeekNumber { get; set; }
        public string Name { get; set; }
        public DateTime WeekFirstDay { get; set; }
        public DateTime WeekLastDay { get; set; }
    }

    public class WorkerModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class ExpenseTypeModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string GlAccountCode { get; set; }
        public int ShowOnListing { get; set; }
        public int Enabled { get; set; }
    }

    public class ExpenseTypeSimpleModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Enabled { get; set; }
    }

    public class ExpenseLocaleModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public byte IsHomeLocale { get; set; }
        public string Shortname { get; set; }
        public double? Localtax { get; set; }
        public double? Localtax2 { get; set; }
        public double? Localtax3 { get; set; }
        public double? Localtax4 { get; set; }
    }

    public class ExpensePaymentSourceModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public byte Reimbursable { get; set; }
    }

    public class ExpenseEntryModel
    {
        public int Id { get; set; }
        public int ReportId { get; set; }
        public DateTime ExpenseDate { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal Kilometer { get; set; }
        public string Description { get; set; }
        public ClientModel Client { get; set; }
        public ExpenseTypeSimpleModel ExpenseType { get; set; }
    }

    public class ExpenseReportModel
    {
        public int ReportId { get; set; }
        public string Label { get; set; }
        public decimal TotalAmount { get; set; }
        public DateTime DateStart { get; set; }
        public DateTime DateEnd { get; set; }
        public WorkerModel Worker { get; set; }
        public List<ExpenseEntryModel> Entries { get; set; }
    }

    /// <summary>GET expenses/{id}; no "Receipt" member (the app's IFormFile would not deserialize).</summary>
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
        public byte LocalTaxApplied { get; set; }
        public string FileReceipt { get; set; }
        public string FileReceiptPath { get; set; }
        public ExpenseTypeSimpleModel ExpenseType { get; set; }
    }

    public class WorkerGpsReturnModel
    {
        public bool IsCheckedIn { get; set; }
        public bool IsIn { get; set; }
        public bool IsPrompt { get; set; }
    }

    public class WorkerReadModel
    {
        public int Id { get; set; }
        public int WorkertypeId { get; set; }
        public string Name { get; set; }
        public string Sin { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Phone { get; set; }
        public string Company { get; set; }
        public int? CompanyId { get; set; }
        public string Skype { get; set; }
        public string Country { get; set; }
        public string Address { get; set; }
        public string MonthlyByweekly { get; set; }
        public int Payperiodid { get; set; }
        public string AllProjectsFlag { get; set; }
        public string AllMaintenanceFlag { get; set; }
        public string SelectedAssociatesIds { get; set; }
        public string State { get; set; }
        public int ParentId { get; set; }
        public string Title { get; set; }
        public string Department { get; set; }
        public decimal HourlyRate { get; set; }
        public double? HouseRate { get; set; }
        public decimal CommissionPercentage { get; set; }
        public int? WorkerLevelId { get; set; }
        public int? MaximizerConnectionId { get; set; }
        public string MaximizerUid { get; set; }
        public DateTime? Created { get; set; }
        public DateTimeOffset Modified { get; set; }
        public byte Enabled { get; set; }
        public string IsDeleted { get; set; }
        public byte? IsAutoCheckIn { get; set; }
    }

    /// <summary>Every error (and a few confirmations): {"message": "..."} with a lower-case key, as the app reads JObject["message"].</summary>
    public class MessageResponse
    {
        [System.Text.Json.Serialization.JsonPropertyName("message")]
        public string Message { get; set; }
    }
}
