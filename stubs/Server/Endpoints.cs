// Stand-in for the company's REST API + SignalR hub: workers (log-in, tokens, GPS), globals, clients,
// device connections, notifications and projects. Paths are relative to {server}/{env}/api/.
using QuataTix.Server.Wire;

namespace QuataTix.Server
{
    public static class Endpoints
    {
        /// <param name="open">endpoints without a token</param>
        /// <param name="api">endpoints that need a Bearer token</param>
        public static void Map(RouteGroupBuilder open, RouteGroupBuilder api)
        {
            // ---- without a token
            open.MapPost("workers/authenticate", (string env, LoginRequest body, Store store) =>
                store.Authenticate(env, body?.Email, body?.Password));

            open.MapPost("workers/reset-password", (string env, ResetPasswordRequest body, Store store) =>
            {
                store.ResetPassword(env, body?.Email);
                return new MessageResponse { Message = "A password reset e-mail has been sent" };
            });

            open.MapGet("globals/versions", (Store store) => store.Versions);

            // ---- workers
            api.MapGet("workers/refresh-token", (HttpContext ctx, Store store) => store.RefreshToken(ServerHost.CallerOf(ctx)));

            api.MapGet("workers/current-worker", (HttpContext ctx, Store store) => store.CurrentWorker(ServerHost.CallerOf(ctx)));

            api.MapGet("workers/gps/auto", (HttpContext ctx, Store store) => store.ToggleAutoCheckIn(ServerHost.CallerOf(ctx)));

            api.MapPost("workers/gps", (HttpContext ctx, WorkerGpsSubmitModel body, Store store) => store.Gps(ServerHost.CallerOf(ctx), body));

            // ---- clients, device connections
            api.MapGet("clients", (HttpContext ctx, Store store) => store.Clients(ServerHost.CallerOf(ctx)));

            api.MapPost("deviceconnections/submit", (HttpContext ctx, DeviceConnectionModel body, Store store) =>
            {
                store.SubmitDeviceConnection(ServerHost.CallerOf(ctx), body);
                return body;
            });

            // ---- notifications
            api.MapPost("notifications", (HttpContext ctx, NotificationPostRequestModel body, Store store) =>
                store.ReadNotifications(ServerHost.CallerOf(ctx), body));

            api.MapPost("notifications/submit-acknowledgement", (HttpContext ctx, NotificationSubmitAcknowledgementModel body, Store store) =>
                store.Acknowledge(ServerHost.CallerOf(ctx), body));

            // ---- projects
            api.MapGet("projects/personal", (HttpContext ctx, Store store) => store.PersonalProjects(ServerHost.CallerOf(ctx)));

            api.MapGet("projects/paged/{kind}/{ascending}/{pageSize:int}/{page:int}", (HttpContext ctx, string kind, string ascending, int pageSize, int page, Store store) =>
            {
                kind = kind.ToLowerInvariant();
                if (kind != "team" && kind != "subordinate")
                {
                    throw new StoreException(400, "Unknown project list (team or subordinate)");
                }
                if (!bool.TryParse(ascending, out var asc))
                {
                    throw new StoreException(400, "The sort order must be True or False");
                }
                return store.PagedProjects(ServerHost.CallerOf(ctx), kind, asc, pageSize, page);
            });

            api.MapGet("projects/get-simple-list-by-client/{clientId:int}", (HttpContext ctx, int clientId, Store store) =>
                store.ClientProjects(ServerHost.CallerOf(ctx), clientId));

            api.MapGet("projects/get-other-activities", (HttpContext ctx, Store store) => store.OtherActivities(ServerHost.CallerOf(ctx)));

            api.MapPost("projects/create", (HttpContext ctx, ProjectSubmitModel body, Store store) =>
            {
                var c = ServerHost.CallerOf(ctx);
                var p = store.CreateProject(c, body);
                return store.ProjectOf(c, p.Id);
            });

            api.MapPost("projects/update", (HttpContext ctx, ProjectSubmitModel body, Store store) =>
            {
                var c = ServerHost.CallerOf(ctx);
                var p = store.UpdateProject(c, body);
                return store.ProjectOf(c, p.Id);
            });
        }
    }
}
