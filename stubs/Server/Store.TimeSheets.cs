// Stand-in for the company's REST API + SignalR hub: daily time sheets, their records, the weeks,
// check-in/out and submitting a week for approval.
using System.Globalization;
using QuataTix.Server.Wire;

namespace QuataTix.Server
{
    public partial class Store
    {
        public static readonly string[] WorkShifts = { "Regular Hours", "After Hours", "Week-End" };

        /// <summary>For tests: the caller-independent list of a worker's time sheets (live objects; take Sync).</summary>
        public List<TimeSheet> TimeSheetsOf(string env, int workerId)
        {
            lock (Sync)
            {
                return GetTenant(env).TimeSheets.Where(s => s.WorkerId == workerId).OrderByDescending(s => s.Date).ToList();
            }
        }

        /// <summary>For tests: the manager's approval: the week's submitted sheets of the worker become closed.</summary>
        public int CloseWeek(string env, int workerId, DateTime anyDayOfWeek)
        {
            lock (Sync)
            {
                var from = WeekStart(anyDayOfWeek);
                var sheets = GetTenant(env).TimeSheets.Where(s => s.WorkerId == workerId && s.Date >= from && s.Date < from.AddDays(7) && s.StatusId == SheetStatus.Submitted).ToList();
                sheets.ForEach(s => s.StatusId = SheetStatus.Closed);
                return sheets.Count;
            }
        }

        // ------------------------------------------------------------------ reading

        /// <summary>time-sheets/paged/{open|submitted|closed}/{pageSize}/{page}: newest date first.</summary>
        public List<TimeSheetListModel> PagedTimeSheets(Caller c, string type, int pageSize, int page)
        {
            lock (Sync)
            {
                var status = SheetStatus.FromWord(type);
                if (status < 0)
                {
                    throw new StoreException(400, "Unknown time sheet type (open, submitted or closed)");
                }
                var q = c.Tenant.TimeSheets.Where(s => s.WorkerId == c.Worker.Id && s.StatusId == status).OrderByDescending(s => s.Date);
                return Page(q, page, pageSize).Select(s => ToModel(c.Tenant, s)).ToList();
            }
        }

        /// <summary>
        /// time-sheets/read: filters "today" ["true"], "date" [a date], "statusId" ["1"|"2"|"3"],
        /// "date-week" [first day of a week] (the 7 days from that day's Sunday); unknown filters are ignored.
        /// Newest date first; Total = the number of sheets found.
        /// </summary>
        public TimeSheetPaginationReadModel ReadTimeSheets(Caller c, ReadModel read)
        {
            lock (Sync)
            {
                IEnumerable<TimeSheet> q = c.Tenant.TimeSheets.Where(s => s.WorkerId == c.Worker.Id);
                foreach (var f in read?.Filters ?? new List<FilterModel>())
                {
                    var value = f?.Values?.FirstOrDefault();
                    switch ((f?.Name ?? "").Trim().ToLowerInvariant())
                    {
                        case "today":
                            if (!string.Equals(value, "false", StringComparison.OrdinalIgnoreCase))
                            {
                                var today = Today;
                                q = q.Where(s => s.Date == today);
                            }
                            break;
                        case "date":
                            var day = Lenient.ClientDate(value, "date").Date;
                            q = q.Where(s => s.Date == day);
                            break;
                        case "statusid":
                            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var statusId))
                            {
                                throw new StoreException(400, "Invalid statusId");
                            }
                            q = q.Where(s => s.StatusId == statusId);
                            break;
                        case "date-week":
                            var sunday = WeekStart(Lenient.ClientDate(value, "date-week"));
                            q = q.Where(s => s.Date >= sunday && s.Date < sunday.AddDays(7));
                            break;
                    }
                }
                var list = q.OrderByDescending(s => s.Date).Select(s => ToModel(c.Tenant, s)).ToList();
                return new TimeSheetPaginationReadModel { Total = list.Count, Data = list };
            }
        }

        /// <summary>One of the caller's sheets as the app's TimeSheetListModel.</summary>
        public TimeSheetListModel TimeSheetModel(Caller c, int sheetId)
        {
            lock (Sync)
            {
                var s = c.Tenant.TimeSheets.FirstOrDefault(x => x.Id == sheetId && x.WorkerId == c.Worker.Id) ?? throw new StoreException(404, "Unknown time sheet");
                return ToModel(c.Tenant, s);
            }
        }

        /// <summary>One of the caller's records as the app's TimeSheetDetailListModel.</summary>
        public TimeSheetDetailListModel RecordModel(Caller c, int recordId)
        {
            lock (Sync)
            {
                var s = c.Tenant.TimeSheets.FirstOrDefault(x => x.WorkerId == c.Worker.Id && x.Records.Any(r => r.Id == recordId))
                    ?? throw new StoreException(404, "Unknown time sheet record");
                return ToModel(c.Tenant, s, s.Records.First(r => r.Id == recordId));
            }
        }

        /// <summary>time-sheets/weeks/{statusId}: the Sunday-Saturday weeks holding a sheet of that status, newest first.</summary>
        public List<TimeSheetWeekReadModel> Weeks(Caller c, int statusId)
        {
            lock (Sync)
            {
                return c.Tenant.TimeSheets.Where(s => s.WorkerId == c.Worker.Id && s.StatusId == statusId)
                    .Select(s => WeekStart(s.Date)).Distinct().OrderByDescending(d => d)
                    .Select(d => new TimeSheetWeekReadModel
                    {
                        WeekNumber = WeekNumber(d),
                        Name = $"WEEK {WeekNumber(d)}",
                        WeekFirstDay = d,
                        WeekLastDay = d.AddDays(6),
                    }).ToList();
            }
        }

        public List<TimeSheetLocationReadModel> Locations(Caller c)
        {
            lock (Sync)
            {
                return c.Tenant.Locations.Select(l => new TimeSheetLocationReadModel { Id = l.Id, Name = l.Name }).ToList();
            }
        }

        /// <summary>
        /// The app's TimeSheetListModel: times as "h:mm tt" or ""; billable = sum of the records;
        /// time off = hours*60+minutes; allocated = finished - started - time off (0 unless both times are set);
        /// WeekNumber = WeekNumber(date); TimeSheetDetails never null.
        /// </summary>
        private TimeSheetListModel ToModel(Tenant t, TimeSheet s)
        {
            var billable = s.Records.Sum(r => r.DurationHours * 60 + r.DurationMinutes);
            var timeOff = s.TimeOffInHours * 60 + s.TimeOffInMinutes;
            var allocated = 0;
            if (s.Started.HasValue && s.Finished.HasValue && s.Finished > s.Started)
            {
                allocated = Math.Max(0, (int)(s.Finished.Value - s.Started.Value).TotalMinutes - timeOff);
            }
            return new TimeSheetListModel
            {
                Id = s.Id,
                Date = s.Date,
                TimeStarted = FormatTime(s.Started),
                TimeFinished = FormatTime(s.Finished),
                BillableTimeInHours = billable / 60,
                BillableTimeInMinutes = billable % 60,
                TotalBillableTimeInMinutes = billable,
                TimeOffInHours = s.TimeOffInHours,
                TimeOffInMinutes = s.TimeOffInMinutes,
                TotalTimeOffInMinutes = timeOff,
                TotalAllocatedTimeInMinutes = allocated,
                WeekNumber = WeekNumber(s.Date),
                StatusId = s.StatusId,
                Status = SheetStatus.Name(s.StatusId),
                TimeSheetDetails = s.Records.OrderBy(r => r.DisplayOrder).ThenBy(r => r.Id).Select(r => ToModel(t, s, r)).ToList(),
            };
        }

        private static TimeSheetDetailListModel ToModel(Tenant t, TimeSheet s, TimeSheetRecord r)
        {
            var project = t.Projects.FirstOrDefault(p => p.Id == r.ProjectId);
            var activity = project == null ? t.OtherActivities.FirstOrDefault(a => a.Id == r.ProjectId) : null;
            return new TimeSheetDetailListModel
            {
                Id = r.Id,
                TimeAttendanceId = s.Id,
                ClientId = r.ClientId,
                ClientName = t.Clients.FirstOrDefault(x => x.Id == r.ClientId)?.Name ?? "",
                ProjectId = r.ProjectId,
                ProjectUniqueId = project?.Code ?? (activity != null ? "OA-" + activity.Id : ""),
                ProjectName = project?.Name ?? activity?.Name ?? "",
                ProjectTaskName = "",
                ServiceName = "",
                ServiceTaskName = "",
                TimeSpentInHours = r.DurationHours,
                TimeSpentInMin = r.DurationMinutes,
                DescriptionOfActivities = r.Description ?? "",
                ComplimentaryWork = r.IsComplimentary,
                WorkShift = r.WorkShift ?? "",
                DisplayOrder = r.DisplayOrder,
            };
        }

        public static string FormatTime(TimeSpan? time) =>
            time.HasValue ? DateTime.MinValue.Add(time.Value).ToString("h:mm tt", CultureInfo.InvariantCulture) : "";

        /// <summary>"" or null = not set; otherwise "h:mm tt" (invariant or current culture), "HH:mm" or any date-time string.</summary>
        public static TimeSpan? ParseTime(string text, string field)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            var s = text.Trim();
            string[] formats = { "h:mm tt", "hh:mm tt", "h:mm:ss tt", "hh:mm:ss tt", "H:mm", "HH:mm", "H:mm:ss", "HH:mm:ss" };
            foreach (var culture in new[] { CultureInfo.InvariantCulture, CultureInfo.CurrentCulture })
            {
                if (DateTime.TryParseExact(s, formats, culture, DateTimeStyles.AllowWhiteSpaces, out var d)
                    || DateTime.TryParseExact(s, new[] { culture.DateTimeFormat.ShortTimePattern, culture.DateTimeFormat.LongTimePattern }, culture, DateTimeStyles.AllowWhiteSpaces, out d)
                    || DateTime.TryParse(s, culture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out d))
                {
                    return d.TimeOfDay;
                }
            }
            throw new StoreException(400, $"Invalid {field} time '{text}'");
        }

        // ------------------------------------------------------------------ daily sheets

        /// <summary>POST time-sheets: one sheet per worker and date; Started/Finished "h:mm tt" or ""; finish after start.</summary>
        public TimeSheet CreateTimeSheet(Caller c, TimeSheetListSubmitModel m)
        {
            lock (Sync)
            {
                if (m == null || m.Date == default)
                {
                    throw new StoreException(400, "Date is required");
                }
                var date = m.Date.Date;
                if (c.Tenant.TimeSheets.Any(s => s.WorkerId == c.Worker.Id && s.Date == date))
                {
                    throw new StoreException(400, $"A time sheet already exists for {date:yyyy-MM-dd}");
                }
                var sheet = new TimeSheet { Id = c.Tenant.NextId(), WorkerId = c.Worker.Id, Date = date };
                ApplyTimes(sheet, m);
                c.Tenant.TimeSheets.Add(sheet);
                return sheet;
            }
        }

        /// <summary>PUT time-sheets: Id of the caller's sheet, which must be open; the date may move to a free day.</summary>
        public TimeSheet UpdateTimeSheet(Caller c, TimeSheetListSubmitModel m)
        {
            lock (Sync)
            {
                if (m == null || m.Id == 0)
                {
                    throw new StoreException(400, "Id is required");
                }
                var sheet = c.Tenant.TimeSheets.FirstOrDefault(s => s.Id == m.Id && s.WorkerId == c.Worker.Id)
                    ?? throw new StoreException(404, "Unknown time sheet");
                RequireOpen(sheet);
                if (m.Date != default && m.Date.Date != sheet.Date)
                {
                    if (c.Tenant.TimeSheets.Any(s => s.WorkerId == c.Worker.Id && s.Date == m.Date.Date))
                    {
                        throw new StoreException(400, $"A time sheet already exists for {m.Date:yyyy-MM-dd}");
                    }
                    sheet.Date = m.Date.Date;
                }
                ApplyTimes(sheet, m);
                return sheet;
            }
        }

        private static void ApplyTimes(TimeSheet sheet, TimeSheetListSubmitModel m)
        {
            var started = ParseTime(m.Started, "start");
            var finished = ParseTime(m.Finished, "finish");
            if (started.HasValue && finished.HasValue && finished < started)
            {
                throw new StoreException(400, "The finish time must be after the start time");
            }
            if (m.TimeOffInHours < 0 || m.TimeOffInMinutes < 0 || m.TimeOffInMinutes > 59)
            {
                throw new StoreException(400, "Invalid time off");
            }
            sheet.Started = started;
            sheet.Finished = finished;
            sheet.TimeOffInHours = m.TimeOffInHours;
            sheet.TimeOffInMinutes = m.TimeOffInMinutes;
        }

        private static void RequireOpen(TimeSheet sheet)
        {
            if (sheet.StatusId != SheetStatus.Open)
            {
                throw new StoreException(400, $"The time sheet of {sheet.Date:yyyy-MM-dd} is {SheetStatus.Name(sheet.StatusId).ToLowerInvariant()} and can no longer be changed");
            }
        }

        /// <summary>time-sheets/submit-for-approval/{date}: the open sheets of that date's Sunday-Saturday week become submitted.</summary>
        public int SubmitWeek(Caller c, DateTime anyDayOfWeek)
        {
            lock (Sync)
            {
                var from = WeekStart(anyDayOfWeek);
                var sheets = c.Tenant.TimeSheets.Where(s => s.WorkerId == c.Worker.Id && s.Date >= from && s.Date < from.AddDays(7) && s.StatusId == SheetStatus.Open).ToList();
                if (sheets.Count == 0)
                {
                    throw new StoreException(400, "There is no open time sheet in that week");
                }
                sheets.ForEach(s => s.StatusId = SheetStatus.Submitted);
                if (c.Worker.ManagerId.HasValue)
                {
                    AddNotification(c.Tenant.Name, c.Worker.ManagerId.Value, $"Time Sheet submitted: week {WeekNumber(from)}",
                        $"{c.Worker.Name} submitted the time sheets of the week of {from:MMM dd, yyyy} for approval.", "Time Sheet Submitted", 3, c.Worker.Name, c.Worker.Id, from.ToString("yyyy-MM-dd"));
                }
                return sheets.Count;
            }
        }

        // ------------------------------------------------------------------ records

        /// <summary>
        /// POST time-sheet-details: ClientId known; ProjectId a project of that client or an other activity;
        /// duration above zero; WorkShift one of "Regular Hours", "After Hours", "Week-End"; the record goes
        /// into the caller's sheet of TimeAttendanceDate (made, open, when there is none), which must be open.
        /// </summary>
        public TimeSheetRecord CreateRecord(Caller c, TimeSheetRecordSubmitModel m)
        {
            lock (Sync)
            {
                ValidateRecord(c, m);
                var sheet = SheetForRecord(c, m.TimeAttendanceDate.Value.Date);
                var record = new TimeSheetRecord { Id = c.Tenant.NextId(), DisplayOrder = sheet.Records.Count + 1 };
                ApplyRecord(record, m);
                sheet.Records.Add(record);
                return record;
            }
        }

        /// <summary>PUT time-sheet-details: Id of the caller's record, in an open sheet; a new date moves it to that day's sheet.</summary>
        public TimeSheetRecord UpdateRecord(Caller c, TimeSheetRecordSubmitModel m)
        {
            lock (Sync)
            {
                if (m == null || m.Id == 0)
                {
                    throw new StoreException(400, "Id is required");
                }
                var sheet = c.Tenant.TimeSheets.FirstOrDefault(s => s.WorkerId == c.Worker.Id && s.Records.Any(r => r.Id == m.Id))
                    ?? throw new StoreException(404, "Unknown time sheet record");
                var record = sheet.Records.First(r => r.Id == m.Id);
                RequireOpen(sheet);
                ValidateRecord(c, m);
                var date = m.TimeAttendanceDate.Value.Date;
                if (date != sheet.Date)
                {
                    var target = SheetForRecord(c, date);
                    sheet.Records.Remove(record);
                    record.DisplayOrder = target.Records.Count + 1;
                    target.Records.Add(record);
                }
                ApplyRecord(record, m);
                return record;
            }
        }

        private TimeSheet SheetForRecord(Caller c, DateTime date)
        {
            var sheet = c.Tenant.TimeSheets.FirstOrDefault(s => s.WorkerId == c.Worker.Id && s.Date == date);
            if (sheet == null)
            {
                sheet = new TimeSheet { Id = c.Tenant.NextId(), WorkerId = c.Worker.Id, Date = date };
                c.Tenant.TimeSheets.Add(sheet);
            }
            RequireOpen(sheet);
            return sheet;
        }

        private static void ValidateRecord(Caller c, TimeSheetRecordSubmitModel m)
        {
            if (m == null)
            {
                throw new StoreException(400, "Record is required");
            }
            if (!m.TimeAttendanceDate.HasValue || m.TimeAttendanceDate.Value == default)
            {
                throw new StoreException(400, "Date is required");
            }
            if (!c.Tenant.Clients.Any(x => x.Id == m.ClientId))
            {
                throw new StoreException(400, m.ClientId == 0 ? "Client is required" : "Unknown client");
            }
            var project = c.Tenant.Projects.FirstOrDefault(p => p.Id == m.ProjectId);
            if (project == null && !c.Tenant.OtherActivities.Any(a => a.Id == m.ProjectId))
            {
                throw new StoreException(400, m.ProjectId == 0 ? "Project or other activity is required" : "Unknown project");
            }
            if (project != null && project.ClientId != m.ClientId)
            {
                throw new StoreException(400, "The project does not belong to that client");
            }
            if (m.DurationHours < 0 || m.DurationMinutes < 0 || m.DurationMinutes > 59 || m.DurationHours * 60 + m.DurationMinutes <= 0)
            {
                throw new StoreException(400, "The duration must be more than zero (minutes 0-59)");
            }
            if (m.DurationHours * 60 + m.DurationMinutes > 24 * 60)
            {
                throw new StoreException(400, "The duration can not be more than 24 hours");
            }
            if (!WorkShifts.Contains(m.WorkShift))
            {
                throw new StoreException(400, "Work shift is required (Regular Hours, After Hours or Week-End)");
            }
        }

        private static void ApplyRecord(TimeSheetRecord r, TimeSheetRecordSubmitModel m)
        {
            r.ProjectId = m.ProjectId;
            r.ClientId = m.ClientId;
            r.DurationHours = m.DurationHours;
            r.DurationMinutes = m.DurationMinutes;
            r.IsComplimentary = (short)(m.IsComplimentary == 1 ? 1 : 0);
            r.Description = m.Description ?? "";
            r.WorkShift = m.WorkShift;
        }

        // ------------------------------------------------------------------ check-in / check-out

        private List<CheckRecord> TodaysChecks(Caller c)
        {
            var today = Today;
            return c.Tenant.Checks.Where(x => x.WorkerId == c.Worker.Id && x.Time.Date == today).ToList();
        }

        /// <summary>
        /// POST time-sheets/check-in-out (today, server clock): "in" needs LocationId 1-3 and no check-in yet today;
        /// "out" needs today's check-in and no check-out yet. Keeps IP, app, location and position.
        /// </summary>
        public CheckRecord CheckInOut(Caller c, TimeSheetCheckSubmitModel m)
        {
            lock (Sync)
            {
                var type = m?.Type?.Trim().ToLowerInvariant();
                if (type != "in" && type != "out")
                {
                    throw new StoreException(400, "Type must be \"in\" or \"out\"");
                }
                var todays = TodaysChecks(c);
                if (type == "in")
                {
                    RequireLocation(c, m.LocationId);
                    if (todays.Any(x => x.Type == "in"))
                    {
                        throw new StoreException(400, "You have already checked in today");
                    }
                }
                else
                {
                    if (!todays.Any(x => x.Type == "in"))
                    {
                        throw new StoreException(400, "You have not checked in today");
                    }
                    if (todays.Any(x => x.Type == "out"))
                    {
                        throw new StoreException(400, "You have already checked out today");
                    }
                }
                var check = new CheckRecord
                {
                    Id = c.Tenant.NextId(),
                    WorkerId = c.Worker.Id,
                    Time = Now,
                    Type = type,
                    SourceIp = m.SourceIp ?? "",
                    SourceApp = m.SourceApp ?? "",
                    LocationId = m.LocationId is > 0 ? m.LocationId : (type == "out" ? todays.First(x => x.Type == "in").LocationId : null),
                    Latitude = m.Latitude,
                    Longitude = m.Longitude,
                };
                c.Tenant.Checks.Add(check);
                return check;
            }
        }

        /// <summary>PUT time-sheets/check-in-out: changes the location (and position, when sent) of the caller's check-in Id.</summary>
        public CheckRecord UpdateCheckIn(Caller c, TimeSheetCheckSubmitModel m)
        {
            lock (Sync)
            {
                if (m == null || m.Id == 0)
                {
                    throw new StoreException(400, "Id is required");
                }
                var check = c.Tenant.Checks.FirstOrDefault(x => x.Id == m.Id && x.WorkerId == c.Worker.Id)
                    ?? throw new StoreException(404, "Unknown check-in");
                if (check.Type != "in")
                {
                    throw new StoreException(400, "Only a check-in can be changed");
                }
                RequireLocation(c, m.LocationId);
                check.LocationId = m.LocationId;
                if (m.Latitude != 0 || m.Longitude != 0)
                {
                    check.Latitude = m.Latitude;
                    check.Longitude = m.Longitude;
                }
                if (!string.IsNullOrEmpty(m.SourceIp))
                {
                    check.SourceIp = m.SourceIp;
                }
                return check;
            }
        }

        private static void RequireLocation(Caller c, int? locationId)
        {
            if (!locationId.HasValue || locationId == 0)
            {
                throw new StoreException(400, "Please select your current location");
            }
            if (!c.Tenant.Locations.Any(l => l.Id == locationId))
            {
                throw new StoreException(400, "Unknown location");
            }
        }

        /// <summary>time-sheets/check-in-out/{date}: the caller's check-in and check-out of that day (null when none).</summary>
        public TimeSheetCheckInOutReadModel GetCheckInOut(Caller c, DateTime date)
        {
            lock (Sync)
            {
                var day = c.Tenant.Checks.Where(x => x.WorkerId == c.Worker.Id && x.Time.Date == date.Date).ToList();
                TimeSheetCheckReadModel toModel(CheckRecord x) => x == null ? null : new TimeSheetCheckReadModel
                {
                    Id = x.Id,
                    WorkerId = x.WorkerId,
                    Type = x.Type,
                    SourceIp = x.SourceIp,
                    SourceApp = x.SourceApp,
                    LocationId = x.LocationId,
                    Location = c.Tenant.Locations.Where(l => l.Id == x.LocationId).Select(l => new TimeSheetLocationReadModel { Id = l.Id, Name = l.Name }).FirstOrDefault(),
                };
                return new TimeSheetCheckInOutReadModel
                {
                    CheckIn = toModel(day.FirstOrDefault(x => x.Type == "in")),
                    CheckOut = toModel(day.LastOrDefault(x => x.Type == "out")),
                };
            }
        }
    }
}
