// Stand-in for the company's REST API + SignalR hub: the in-memory data and its rules
// (environments, workers, tokens, notifications, projects, GPS). Time sheets and expenses are in
// Store.TimeSheets.cs and Store.Expenses.cs. Every public member takes the lock, so tests may call
// them while the server runs.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using QuataTix.Server.Wire;

namespace QuataTix.Server
{
    /// <summary>The caller of an endpoint: its environment and worker (from the Bearer token).</summary>
    public record Caller(Tenant Tenant, Worker Worker);

    /// <summary>A token handed out by workers/authenticate or workers/refresh-token.</summary>
    public class Session
    {
        public string Token { get; set; }
        public string Environment { get; set; }
        public int WorkerId { get; set; }
        public DateTime Expires { get; set; }
    }

    public partial class Store
    {
        private readonly Dictionary<string, Tenant> _tenants = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Session> _sessions = new(StringComparer.Ordinal);

        /// <summary>The lock every member takes; take it too when reading the Tenant lists directly.</summary>
        public object Sync { get; } = new object();

        /// <summary>The server's clock; a test may replace it to move "today".</summary>
        public Func<DateTime> Clock { get; set; } = () => DateTime.Now;

        /// <summary>How long a token lives (the app wants an expiry date after today).</summary>
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromDays(3);

        /// <summary>What globals/versions answers; the seed sets 1.0.0, the app stand-in's version.</summary>
        public VersionReadModel Versions { get; set; } = new VersionReadModel { MobileVersionAndroid = "1.0.0", MobileVersionIos = "1.0.0" };

        /// <summary>Sets what globals/versions answers (the app prompts for an update when it differs from its own version).</summary>
        public void SetVersions(string android, string ios)
        {
            lock (Sync)
            {
                Versions = new VersionReadModel { MobileVersionAndroid = android, MobileVersionIos = ios };
            }
        }

        /// <summary>Folder of the uploaded receipts: {UploadsDir}/{env}/{FileReceiptPath}.</summary>
        public string UploadsDir { get; }

        /// <summary>Raised (inside the lock) for every notification added; ServerHost pushes "SyncNotifications" to the hub connections its worker registered.</summary>
        public event Action<string, Notification> NotificationAdded;

        public Store(string seedPath, string dataDir)
        {
            UploadsDir = Path.Combine(dataDir, "uploads");
            Directory.CreateDirectory(UploadsDir);
            var seed = JsonSerializer.Deserialize<SeedFile>(File.ReadAllText(seedPath), Json.Options);
            Load(seed);
        }

        public DateTime Now => DateTime.SpecifyKind(Clock(), DateTimeKind.Unspecified);

        public DateTime Today => Now.Date;

        /// <summary>All environments by name (case-insensitive).</summary>
        public IReadOnlyDictionary<string, Tenant> Environments => _tenants;

        public Tenant FindTenant(string env)
        {
            lock (Sync)
            {
                return env != null && _tenants.TryGetValue(env.Trim(), out var t) ? t : null;
            }
        }

        public Tenant GetTenant(string env) => FindTenant(env) ?? throw new StoreException(404, "Unknown environment");

        public Worker FindWorker(string env, string email)
        {
            lock (Sync)
            {
                return FindTenant(env)?.Workers.FirstOrDefault(w => string.Equals(w.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
            }
        }

        // ------------------------------------------------------------------ seed

        private void Load(SeedFile seed)
        {
            if (seed.Versions != null)
            {
                Versions = seed.Versions;
            }

            var today = Today;
            var sunday = WeekStart(today);
            foreach (var s in seed.Environments)
            {
                var t = new Tenant
                {
                    Name = s.Name,
                    Workers = s.Workers,
                    Clients = s.Clients,
                    OtherActivities = s.OtherActivities,
                    Locations = s.Locations,
                    ExpenseTypes = s.ExpenseTypes,
                    ExpenseLocales = s.ExpenseLocales,
                    PaymentSources = s.PaymentSources,
                    KilometerRate = s.KilometerRate,
                };
                foreach (var p in s.Projects)
                {
                    t.Projects.Add(new Project
                    {
                        Id = p.Id,
                        Code = ProjectCode(p.Id),
                        ClientId = p.ClientId,
                        Name = p.Name,
                        Description = p.Description ?? "",
                        AssignedToWorkerId = p.AssignedToWorkerId,
                        CreatedByWorkerId = p.AssignedToWorkerId,
                        Completion = p.Completion,
                        PriorityId = p.PriorityId,
                        DeadLine = p.DeadlineInDays.HasValue ? today.AddDays(p.DeadlineInDays.Value) : null,
                        Start = today.AddDays(-p.ModifiedDaysAgo - 30),
                        Modified = Now.AddDays(-p.ModifiedDaysAgo),
                        ProjectTaskCount = p.ProjectTaskCount,
                        FilesCount = p.FilesCount,
                    });
                }
                foreach (var n in s.Notifications)
                {
                    t.Notifications.Add(new Notification
                    {
                        Id = n.Id,
                        WorkerId = n.WorkerId,
                        EventId = n.EventId,
                        EventName = n.EventName ?? "",
                        SentBy = n.SentBy ?? "",
                        SentById = n.SentById,
                        CreatedAt = Now.AddMinutes(-n.MinutesAgo),
                        Subject = n.Subject ?? "",
                        Message = n.Message ?? "",
                        ObjectId = n.ObjectId ?? "",
                        IsAcknowledged = n.IsAcknowledged,
                    });
                }
                foreach (var ts in s.TimeSheets)
                {
                    var date = sunday.AddDays(-7 * ts.WeeksAgo + (ts.Weekday - 1));
                    if (date >= today)
                    {
                        continue;
                    }
                    t.TimeSheets.Add(new TimeSheet
                    {
                        Id = ts.Id,
                        WorkerId = ts.WorkerId,
                        Date = date,
                        Started = ParseTime(ts.Started, "Started"),
                        Finished = ParseTime(ts.Finished, "Finished"),
                        TimeOffInHours = ts.TimeOffInHours,
                        TimeOffInMinutes = ts.TimeOffInMinutes,
                        StatusId = ts.StatusId,
                        Records = ts.Records,
                    });
                }
                foreach (var r in s.ExpenseReports)
                {
                    var report = new ExpenseReport
                    {
                        ReportId = r.ReportId,
                        WorkerId = r.WorkerId,
                        Label = r.Label,
                        Status = r.Status,
                        Created = Now.AddDays(-r.CreatedDaysAgo),
                    };
                    foreach (var e in r.Entries)
                    {
                        e.ExpenseDate = today.AddDays(-e.DaysAgo);
                        report.Entries.Add(e);
                    }
                    t.ExpenseReports.Add(report);
                }
                _tenants[t.Name] = t;
            }
        }

        // ------------------------------------------------------------------ tokens

        public AuthenticationResponse Authenticate(string env, string email, string password)
        {
            lock (Sync)
            {
                var tenant = GetTenant(env);
                if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                {
                    throw new StoreException(400, "Email and password are required");
                }
                var worker = tenant.Workers.FirstOrDefault(w => string.Equals(w.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
                if (worker == null || worker.Password != password)
                {
                    throw new StoreException(401, "Invalid credentials");
                }
                return NewSessionResponse(tenant, worker);
            }
        }

        /// <summary>The live session of this token in this environment, or null.</summary>
        public Session FindSession(string env, string token)
        {
            lock (Sync)
            {
                if (token == null || !_sessions.TryGetValue(token, out var s))
                {
                    return null;
                }
                if (!string.Equals(s.Environment, env?.Trim(), StringComparison.OrdinalIgnoreCase) || s.Expires <= Now)
                {
                    return null;
                }
                return s;
            }
        }

        public Caller CallerOf(Session session)
        {
            lock (Sync)
            {
                var tenant = GetTenant(session.Environment);
                var worker = tenant.Workers.FirstOrDefault(w => w.Id == session.WorkerId) ?? throw new StoreException(401, "Unknown worker");
                return new Caller(tenant, worker);
            }
        }

        /// <summary>workers/refresh-token: a new token; the old one stays valid until its own expiry.</summary>
        public AuthenticationResponse RefreshToken(Caller caller)
        {
            lock (Sync)
            {
                return NewSessionResponse(caller.Tenant, caller.Worker);
            }
        }

        /// <summary>For tests: a live token for a worker, as if it had logged in.</summary>
        public string IssueToken(string env, string email)
        {
            lock (Sync)
            {
                var tenant = GetTenant(env);
                var worker = FindWorker(env, email) ?? throw new StoreException(404, "Unknown worker");
                return NewSessionResponse(tenant, worker).Token;
            }
        }

        /// <summary>For tests: makes a token (or, with null, every token) expired.</summary>
        public void ExpireTokens(string token = null)
        {
            lock (Sync)
            {
                foreach (var s in _sessions.Values.Where(s => token == null || s.Token == token))
                {
                    s.Expires = Now.AddSeconds(-1);
                }
            }
        }

        private AuthenticationResponse NewSessionResponse(Tenant tenant, Worker worker)
        {
            var session = new Session
            {
                Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant(),
                Environment = tenant.Name,
                WorkerId = worker.Id,
                Expires = Now.Add(TokenLifetime),
            };
            _sessions[session.Token] = session;
            return new AuthenticationResponse
            {
                Id = worker.Id.ToString(CultureInfo.InvariantCulture),
                Email = worker.Email,
                Token = session.Token,
                Name = worker.Name,
                IsManager = worker.IsManager,
                TokenExpirationDate = session.Expires,
            };
        }

        public void ResetPassword(string env, string email)
        {
            lock (Sync)
            {
                var tenant = GetTenant(env);
                if (string.IsNullOrWhiteSpace(email))
                {
                    throw new StoreException(400, "Email is required");
                }
                if (FindWorker(env, email) == null)
                {
                    throw new StoreException(400, "No worker with this email");
                }
                tenant.PasswordResets.Add(email.Trim());
            }
        }

        // ------------------------------------------------------------------ workers

        public WorkerReadModel CurrentWorker(Caller c)
        {
            lock (Sync)
            {
                var w = c.Worker;
                return new WorkerReadModel
                {
                    Id = w.Id,
                    WorkertypeId = w.IsManager ? 2 : 1,
                    Name = w.Name,
                    Email = w.Email,
                    Phone = w.Phone ?? "",
                    Company = c.Tenant.Name,
                    Title = w.Title ?? "",
                    ParentId = w.ManagerId ?? 0,
                    SelectedAssociatesIds = string.Join(",", Subordinates(c.Tenant, w).Select(s => s.Id)),
                    AllProjectsFlag = "0",
                    AllMaintenanceFlag = "0",
                    MonthlyByweekly = "",
                    Created = Today.AddYears(-1),
                    Modified = new DateTimeOffset(Now, TimeSpan.Zero),
                    Enabled = 1,
                    IsDeleted = "0",
                    IsAutoCheckIn = (byte)(w.IsAutoCheckIn ? 1 : 0),
                };
            }
        }

        /// <summary>workers/gps/auto: flips the auto check-in setting and returns the new value.</summary>
        public bool ToggleAutoCheckIn(Caller c)
        {
            lock (Sync)
            {
                c.Worker.IsAutoCheckIn = !c.Worker.IsAutoCheckIn;
                return c.Worker.IsAutoCheckIn;
            }
        }

        /// <summary>
        /// workers/gps: keeps the position; IsCheckedIn = checked in today and not out; IsIn = within the
        /// worker's office radius; IsPrompt = the two disagree (arrived but not checked in, or left while checked in).
        /// </summary>
        public WorkerGpsReturnModel Gps(Caller c, WorkerGpsSubmitModel gps)
        {
            lock (Sync)
            {
                if (gps == null)
                {
                    throw new StoreException(400, "Position is required");
                }
                c.Worker.GpsLog.Add(gps);
                var todays = TodaysChecks(c);
                var checkedIn = todays.Any(x => x.Type == "in") && !todays.Any(x => x.Type == "out");
                var isIn = DistanceMeters(gps.Latitude, gps.Longitude, c.Worker.OfficeLatitude, c.Worker.OfficeLongitude) <= c.Worker.OfficeRadiusMeters;
                return new WorkerGpsReturnModel { IsCheckedIn = checkedIn, IsIn = isIn, IsPrompt = isIn != checkedIn };
            }
        }

        public static double DistanceMeters(double lat1, double lon1, double lat2, double lon2)
        {
            const double r = 6371000;
            double rad(double d) => d * Math.PI / 180;
            var dLat = rad(lat2 - lat1);
            var dLon = rad(lon2 - lon1);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * r * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        private static IEnumerable<Worker> Subordinates(Tenant t, Worker manager) =>
            t.Workers.Where(w => w.ManagerId == manager.Id && w.Id != manager.Id);

        // ------------------------------------------------------------------ device connections / hub

        public void HubConnected(string env, string connectionId)
        {
            lock (Sync)
            {
                FindTenant(env)?.HubConnections.Add(connectionId);
            }
        }

        public void HubDisconnected(string env, string connectionId)
        {
            lock (Sync)
            {
                var t = FindTenant(env);
                if (t == null)
                {
                    return;
                }
                t.HubConnections.Remove(connectionId);
                foreach (var w in t.Workers)
                {
                    w.DeviceConnections.Remove(connectionId);
                }
            }
        }

        /// <summary>deviceconnections/submit: keeps (or, with IsConnected false, drops) the hub connection id with the worker.</summary>
        public void SubmitDeviceConnection(Caller c, DeviceConnectionModel model)
        {
            lock (Sync)
            {
                if (model == null || string.IsNullOrWhiteSpace(model.ConnectionId))
                {
                    throw new StoreException(400, "ConnectionId is required");
                }
                c.Worker.DeviceConnections.Remove(model.ConnectionId);
                if (model.IsConnected)
                {
                    c.Worker.DeviceConnections.Add(model.ConnectionId);
                }
            }
        }

        // ------------------------------------------------------------------ notifications

        /// <summary>Adds a notification for a worker and raises NotificationAdded (the hub then pushes "SyncNotifications").</summary>
        public Notification AddNotification(string env, int workerId, string subject, string message,
            string eventName = "General", int eventId = 0, string sentBy = "System", int sentById = 0, string objectId = "")
        {
            lock (Sync)
            {
                var t = GetTenant(env);
                var n = new Notification
                {
                    Id = t.NextId(),
                    WorkerId = workerId,
                    EventId = eventId,
                    EventName = eventName ?? "",
                    SentBy = sentBy ?? "",
                    SentById = sentById,
                    CreatedAt = Now,
                    Subject = subject ?? "",
                    Message = message ?? "",
                    ObjectId = objectId ?? "",
                };
                t.Notifications.Add(n);
                NotificationAdded?.Invoke(t.Name, n);
                return n;
            }
        }

        /// <summary>
        /// POST notifications: the caller's notifications, newest first unless IsAscending; Filters.IsAcknowledged
        /// -1 all, 0 unread, 1 read; DateRangeFrom/To on CreatedAt (a To at midnight includes that whole day);
        /// EventId / SentById / Search when given; Page is 1-based, PageSize 0 = all.
        /// </summary>
        public List<NotificationModel> ReadNotifications(Caller c, NotificationPostRequestModel request)
        {
            lock (Sync)
            {
                var p = request?.Pagination ?? new PaginationModel { Page = 1, PageSize = 20 };
                var f = request?.Filters ?? new NotificationPostRequestFiltersModel { IsAcknowledged = -1 };
                IEnumerable<Notification> q = c.Tenant.Notifications.Where(n => n.WorkerId == c.Worker.Id);
                if (f.IsAcknowledged == 0)
                {
                    q = q.Where(n => !n.IsAcknowledged);
                }
                else if (f.IsAcknowledged == 1)
                {
                    q = q.Where(n => n.IsAcknowledged);
                }
                if (f.DateRangeFrom.HasValue)
                {
                    q = q.Where(n => n.CreatedAt >= f.DateRangeFrom.Value);
                }
                if (f.DateRangeTo.HasValue)
                {
                    var to = f.DateRangeTo.Value;
                    if (to.TimeOfDay == TimeSpan.Zero && to < DateTime.MaxValue.Date)
                    {
                        to = to.AddDays(1).AddTicks(-1);
                    }
                    q = q.Where(n => n.CreatedAt <= to);
                }
                if (f.EventId.HasValue)
                {
                    q = q.Where(n => n.EventId == f.EventId.Value);
                }
                if (f.SentById.HasValue)
                {
                    q = q.Where(n => n.SentById == f.SentById.Value);
                }
                if (!string.IsNullOrWhiteSpace(p.Search))
                {
                    q = q.Where(n => (n.Subject + " " + n.Message).Contains(p.Search.Trim(), StringComparison.OrdinalIgnoreCase));
                }
                q = p.IsAscending ? q.OrderBy(n => n.CreatedAt).ThenBy(n => n.Id) : q.OrderByDescending(n => n.CreatedAt).ThenByDescending(n => n.Id);
                return Page(q, p.Page, p.PageSize).Select(ToModel).ToList();
            }
        }

        /// <summary>notifications/submit-acknowledgement: sets or clears IsAcknowledged; returns the caller's notifications, newest first.</summary>
        public List<NotificationModel> Acknowledge(Caller c, NotificationSubmitAcknowledgementModel model)
        {
            lock (Sync)
            {
                if (model == null)
                {
                    throw new StoreException(400, "AcknowledgementId is required");
                }
                var n = c.Tenant.Notifications.FirstOrDefault(x => x.Id == model.AcknowledgementId && x.WorkerId == c.Worker.Id)
                    ?? throw new StoreException(404, "Unknown notification");
                n.IsAcknowledged = model.IsAcknowledged;
                return c.Tenant.Notifications.Where(x => x.WorkerId == c.Worker.Id)
                    .OrderByDescending(x => x.CreatedAt).ThenByDescending(x => x.Id).Select(ToModel).ToList();
            }
        }

        private static NotificationModel ToModel(Notification n) => new NotificationModel
        {
            Id = n.Id,
            EventId = n.EventId,
            SentBy = n.SentBy ?? "",
            SentById = n.SentById,
            CreatedAt = n.CreatedAt,
            Subject = n.Subject ?? "",
            Message = n.Message ?? "",
            ObjectId = n.ObjectId ?? "",
            IsAcknowledged = n.IsAcknowledged,
            EventName = n.EventName ?? "",
        };

        // ------------------------------------------------------------------ clients, projects, activities

        public List<ClientModel> Clients(Caller c)
        {
            lock (Sync)
            {
                return c.Tenant.Clients.OrderBy(x => x.Name).Select(x => new ClientModel { Id = x.Id, Name = x.Name }).ToList();
            }
        }

        public List<OtherActivityModel> OtherActivities(Caller c)
        {
            lock (Sync)
            {
                return c.Tenant.OtherActivities.Select(x => new OtherActivityModel { Id = x.Id, Name = x.Name }).ToList();
            }
        }

        /// <summary>projects/personal: projects assigned to or created by the caller, last modified first.</summary>
        public List<ProjectModel> PersonalProjects(Caller c)
        {
            lock (Sync)
            {
                return c.Tenant.Projects.Where(p => p.AssignedToWorkerId == c.Worker.Id || p.CreatedByWorkerId == c.Worker.Id)
                    .OrderByDescending(p => p.Modified).ThenByDescending(p => p.Id)
                    .Select(p => ToModel(c.Tenant, p)).ToList();
            }
        }

        /// <summary>
        /// projects/paged/{team|subordinate}/{asc}/{pageSize}/{page}/: team = every project of the environment;
        /// subordinate = projects assigned to the caller's subordinates (empty for a non-manager).
        /// Ordered by id (= project code) ascending or descending; page is 1-based.
        /// </summary>
        public List<ProjectModel> PagedProjects(Caller c, string kind, bool ascending, int pageSize, int page)
        {
            lock (Sync)
            {
                IEnumerable<Project> q;
                if (kind == "subordinate")
                {
                    var ids = Subordinates(c.Tenant, c.Worker).Select(w => w.Id).ToHashSet();
                    q = c.Worker.IsManager ? c.Tenant.Projects.Where(p => ids.Contains(p.AssignedToWorkerId)) : Enumerable.Empty<Project>();
                }
                else
                {
                    q = c.Tenant.Projects;
                }
                q = ascending ? q.OrderBy(p => p.Id) : q.OrderByDescending(p => p.Id);
                return Page(q, page, pageSize).Select(p => ToModel(c.Tenant, p)).ToList();
            }
        }

        /// <summary>One project of the caller's environment as the app's ProjectModel.</summary>
        public ProjectModel ProjectOf(Caller c, int id)
        {
            lock (Sync)
            {
                var p = c.Tenant.Projects.FirstOrDefault(x => x.Id == id) ?? throw new StoreException(404, "Unknown project");
                return ToModel(c.Tenant, p);
            }
        }

        /// <summary>projects/get-simple-list-by-client/{clientId}: the client's projects by name.</summary>
        public List<SimpleProjectModel> ClientProjects(Caller c, int clientId)
        {
            lock (Sync)
            {
                return c.Tenant.Projects.Where(p => p.ClientId == clientId).OrderBy(p => p.Name)
                    .Select(p => new SimpleProjectModel { Id = p.Id, ProjectName = p.Name }).ToList();
            }
        }

        /// <summary>projects/create: Name and a known ClientId required; assigned to AssignedToWorkerId or the caller.</summary>
        public Project CreateProject(Caller c, ProjectSubmitModel m)
        {
            lock (Sync)
            {
                ValidateProject(c, m);
                var assignee = m.AssignedToWorkerId != 0 ? m.AssignedToWorkerId : c.Worker.Id;
                var id = c.Tenant.NextId();
                var p = new Project
                {
                    Id = id,
                    Code = ProjectCode(id),
                    ClientId = m.ClientId,
                    Name = m.Name.Trim(),
                    Description = m.Description ?? "",
                    AssignedToWorkerId = assignee,
                    CreatedByWorkerId = c.Worker.Id,
                    Completion = m.Completion ?? 0,
                    PriorityId = m.Priority,
                    Enabled = m.Enabled,
                    Start = m.Start,
                    DeadLine = m.Deadline,
                    Modified = Now,
                    IsFixedCost = m.IsFixedCost,
                };
                c.Tenant.Projects.Add(p);
                ProjectsChanged?.Invoke(c.Tenant.Name, p);
                if (assignee != c.Worker.Id)
                {
                    AddNotification(c.Tenant.Name, assignee, $"New project {p.Code}: {p.Name}",
                        $"{c.Worker.Name} assigned the project {p.Code}: {p.Name} to you.", "Project Assigned", 1, c.Worker.Name, c.Worker.Id, p.Code);
                }
                return p;
            }
        }

        /// <summary>
        /// projects/update: Id must be a project of the environment; Name and ClientId as for create.
        /// AssignedToWorkerId 0 keeps the current assignee (the tablet form does not send it).
        /// </summary>
        public Project UpdateProject(Caller c, ProjectSubmitModel m)
        {
            lock (Sync)
            {
                ValidateProject(c, m);
                var p = c.Tenant.Projects.FirstOrDefault(x => x.Id == m.Id) ?? throw new StoreException(404, "Unknown project");
                p.ClientId = m.ClientId;
                p.Name = m.Name.Trim();
                p.Description = m.Description ?? "";
                if (m.Completion.HasValue)
                {
                    p.Completion = m.Completion.Value;
                }
                if (m.AssignedToWorkerId != 0)
                {
                    p.AssignedToWorkerId = m.AssignedToWorkerId;
                }
                p.Enabled = m.Enabled;
                if (m.Priority != 0)
                {
                    p.PriorityId = m.Priority;
                }
                if (m.Start.HasValue)
                {
                    p.Start = m.Start;
                }
                if (m.Deadline.HasValue)
                {
                    p.DeadLine = m.Deadline;
                }
                p.Modified = Now;
                p.IsAcknowledged = false;
                ProjectsChanged?.Invoke(c.Tenant.Name, p);
                if (p.AssignedToWorkerId != c.Worker.Id)
                {
                    AddNotification(c.Tenant.Name, p.AssignedToWorkerId, $"Project {p.Code} updated",
                        $"{c.Worker.Name} updated the project {p.Code}: {p.Name}.", "Project Updated", 2, c.Worker.Name, c.Worker.Id, p.Code);
                }
                return p;
            }
        }

        private static void ValidateProject(Caller c, ProjectSubmitModel m)
        {
            if (m == null)
            {
                throw new StoreException(400, "Project is required");
            }
            if (string.IsNullOrWhiteSpace(m.Name))
            {
                throw new StoreException(400, "Project name is required");
            }
            if (m.ClientId == 0)
            {
                throw new StoreException(400, "Client is required");
            }
            if (!c.Tenant.Clients.Any(x => x.Id == m.ClientId))
            {
                throw new StoreException(400, "Unknown client");
            }
            if (m.AssignedToWorkerId != 0 && !c.Tenant.Workers.Any(w => w.Id == m.AssignedToWorkerId))
            {
                throw new StoreException(400, "Unknown worker");
            }
            if (m.Completion.HasValue && (m.Completion < 0 || m.Completion > 100))
            {
                throw new StoreException(400, "Completion must be between 0 and 100");
            }
        }

        public static string ProjectCode(int id) => "PRJ-" + id.ToString("0000", CultureInfo.InvariantCulture);

        /// <summary>Priority colours (background, text): 0 none, 1 highest .. 10 lowest, 11 emergency.</summary>
        public static (string Back, string Text) PriorityColors(int priorityId) => priorityId switch
        {
            11 => ("#000000", "#FFFFFF"),
            1 or 2 => ("#D32F2F", "#FFFFFF"),
            3 or 4 => ("#F57C00", "#FFFFFF"),
            5 or 6 => ("#FBC02D", "#000000"),
            7 or 8 => ("#388E3C", "#FFFFFF"),
            9 or 10 => ("#1976D2", "#FFFFFF"),
            _ => ("#E0E0E0", "#000000"),
        };

        private ProjectModel ToModel(Tenant t, Project p)
        {
            var colors = PriorityColors(p.PriorityId);
            var minutes = t.TimeSheets.SelectMany(s => s.Records).Where(r => r.ProjectId == p.Id).Sum(r => r.DurationHours * 60 + r.DurationMinutes);
            var workers = t.TimeSheets.Where(s => s.Records.Any(r => r.ProjectId == p.Id)).Select(s => s.WorkerId)
                .Append(p.AssignedToWorkerId).Distinct().Count();
            return new ProjectModel
            {
                Id = p.Id,
                ProjectId = p.Code,
                ClientId = p.ClientId,
                ProjectName = p.Name,
                IsAcknowledged = p.IsAcknowledged,
                AssignedToWorkerName = t.Workers.FirstOrDefault(w => w.Id == p.AssignedToWorkerId)?.Name ?? "",
                DeadLine = p.DeadLine,
                ProjectTaskCount = p.ProjectTaskCount,
                ProjectWorkerCount = workers,
                PriorityId = p.PriorityId,
                ProjectStatusId = p.ProjectStatusId,
                TimeAttendanceDetailsMinuteTotal = minutes,
                Completion = p.Completion,
                Modified = p.Modified,
                FilesCount = p.FilesCount,
                PriorityColor = colors.Back,
                PriorityTextColor = colors.Text,
                Description = p.Description ?? "",
                Enabled = p.Enabled,
                AssignedToWorkerId = p.AssignedToWorkerId,
            };
        }

        // ------------------------------------------------------------------ helpers

        /// <summary>1-based page; pageSize 0 or less = everything.</summary>
        public static IEnumerable<T> Page<T>(IEnumerable<T> items, int page, int pageSize)
        {
            if (pageSize <= 0)
            {
                return items;
            }
            return items.Skip((Math.Max(page, 1) - 1) * pageSize).Take(pageSize);
        }

        /// <summary>Sunday of the date's week.</summary>
        public static DateTime WeekStart(DateTime date) => date.Date.AddDays(-(int)date.DayOfWeek);

        /// <summary>The ISO number of the date's week (that of its Monday).</summary>
        public static int WeekNumber(DateTime date) => ISOWeek.GetWeekOfYear(WeekStart(date).AddDays(1));

        /// <summary>Raised (inside the lock) for every project created or updated; ServerHost pushes "refresh projects" to the environment's hub connections.</summary>
        public event Action<string, Project> ProjectsChanged;
    }
}
