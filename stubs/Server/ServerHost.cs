// Stand-in for the company's REST API + SignalR hub: builds the whole server.
// URLs: {server}/{env}/api/..., {server}/{env}/uploads/... (no auth) and {server}/{env}/chatHub,
// env = the environment (tenant) typed at log-in. Settings (command line --key value or environment):
//   --urls  (default http://127.0.0.1:5080; tests pass http://127.0.0.1:0)
//   --seed  (default seed.json beside the assembly)
//   --dataDir  (receipts go to {dataDir}/uploads; default a fresh folder under the temp dir, deleted on stop)
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.StaticFiles;
using QuataTix.Server.Wire;

namespace QuataTix.Server
{
    /// <summary>Marks the endpoints that need "Authorization: Bearer {token}" of a live token of the URL's environment.</summary>
    public sealed class RequiresToken
    {
    }

    public static class ServerHost
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        private static readonly string[] EnvironmentAreas = { "api", "uploads", "chathub" };

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory,
            });
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(DefaultUrl);
            }
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

            var seed = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            var ownDataDir = string.IsNullOrEmpty(builder.Configuration["dataDir"]);
            var dataDir = ownDataDir ? Path.Combine(Path.GetTempPath(), "quatatix-server", Guid.NewGuid().ToString("N")) : builder.Configuration["dataDir"];
            builder.Services.AddSingleton(new Store(seed, dataDir));
            builder.Services.AddSignalR();
            builder.Services.Configure<JsonOptions>(o => Json.Configure(o.SerializerOptions));
            builder.Services.Configure<RouteHandlerOptions>(o => o.ThrowOnBadRequest = true);

            var app = builder.Build();
            var store = app.Services.GetRequiredService<Store>();
            var hub = app.Services.GetRequiredService<IHubContext<ChatHub>>();
            if (ownDataDir)
            {
                app.Lifetime.ApplicationStopped.Register(() =>
                {
                    try { Directory.Delete(dataDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                });
            }
            store.NotificationAdded += (env, n) => _ = hub.Clients.Clients(store.GetTenant(env).Workers.Where(w => w.Id == n.WorkerId).SelectMany(w => w.DeviceConnections).ToList()).SendAsync("SyncNotifications", n.Subject);
            store.ProjectsChanged += (env, p) => _ = hub.Clients.Group(ChatHub.GroupOf(env)).SendAsync("refresh projects", p.Code);

            app.Use(WriteErrors);
            app.Use(CheckEnvironment);
            app.UseStatusCodePages(async ctx =>
            {
                var r = ctx.HttpContext.Response;
                if (!r.HasStarted && (r.ContentLength ?? 0) == 0)
                {
                    await WriteMessage(ctx.HttpContext, r.StatusCode, Microsoft.AspNetCore.WebUtilities.ReasonPhrases.GetReasonPhrase(r.StatusCode));
                }
            });
            app.UseRouting();
            app.Use(CheckToken);

            app.MapGet("/", () => Results.Text("QuataTix server stand-in: {server}/{env}/api/..., {server}/{env}/uploads/..., {server}/{env}/chatHub\n"));
            app.MapHub<ChatHub>("/{env}/chatHub");
            app.MapGet("/{env}/uploads/{**path}", (string env, string path) =>
            {
                var file = store.UploadFile(env, path);
                if (file == null)
                {
                    throw new StoreException(404, "No such file");
                }
                var contentType = new FileExtensionContentTypeProvider().TryGetContentType(file, out var ct) ? ct : "application/octet-stream";
                return Results.File(file, contentType);
            });

            var open = app.MapGroup("/{env}/api");
            var api = app.MapGroup("/{env}/api").WithMetadata(new RequiresToken());
            Endpoints.Map(open, api);
            EndpointsTimeSheets.Map(api);
            EndpointsExpenses.Map(api);
            return app;
        }

        /// <summary>The address the started server listens on (with the real port when started on port 0).</summary>
        public static string BaseAddress(WebApplication app) =>
            app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');

        /// <summary>The caller set by CheckToken.</summary>
        public static Caller CallerOf(HttpContext ctx) => (Caller)ctx.Items[typeof(Caller)];

        public static Task WriteMessage(HttpContext ctx, int status, string message)
        {
            ctx.Response.StatusCode = status;
            return ctx.Response.WriteAsJsonAsync(new MessageResponse { Message = message }, Json.Options);
        }

        /// <summary>Refusals and failures become {"message": "..."} (the app reads JObject["message"]).</summary>
        private static async Task WriteErrors(HttpContext ctx, RequestDelegate next)
        {
            try
            {
                await next(ctx);
            }
            catch (Exception e) when (!ctx.Response.HasStarted)
            {
                ctx.Response.Clear();
                switch (e)
                {
                    case StoreException se:
                        await WriteMessage(ctx, se.StatusCode, se.Message);
                        break;
                    case BadHttpRequestException be:
                        await WriteMessage(ctx, be.StatusCode, be.InnerException?.Message ?? be.Message);
                        break;
                    case System.Text.Json.JsonException je:
                        await WriteMessage(ctx, 400, "Invalid JSON: " + je.Message);
                        break;
                    default:
                        LogFailure(ctx, e);
                        await WriteMessage(ctx, 500, "Server error: " + e.Message);
                        break;
                }
            }
        }

        private static void LogFailure(HttpContext ctx, Exception e) =>
            ctx.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger("QuataTix.Server").LogError(e, "{Method} {Path} failed", ctx.Request.Method, ctx.Request.Path);

        /// <summary>/{env}/api|uploads|chatHub... of an environment the seed does not know: 404 {"message":"Unknown environment"}.</summary>
        private static Task CheckEnvironment(HttpContext ctx, RequestDelegate next)
        {
            var parts = (ctx.Request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2 && EnvironmentAreas.Contains(parts[1].ToLowerInvariant()))
            {
                var store = ctx.RequestServices.GetRequiredService<Store>();
                if (store.FindTenant(Uri.UnescapeDataString(parts[0])) == null)
                {
                    return WriteMessage(ctx, 404, "Unknown environment");
                }
            }
            return next(ctx);
        }

        /// <summary>Endpoints marked RequiresToken: a live Bearer token of the URL's environment, else 401.</summary>
        private static Task CheckToken(HttpContext ctx, RequestDelegate next)
        {
            var endpoint = ctx.GetEndpoint();
            if (endpoint?.Metadata.GetMetadata<RequiresToken>() == null)
            {
                return next(ctx);
            }
            var header = ctx.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || header.Length <= 7)
            {
                return WriteMessage(ctx, 401, "Authorization required");
            }
            var store = ctx.RequestServices.GetRequiredService<Store>();
            var session = store.FindSession(ctx.GetRouteValue("env") as string, header.Substring(7).Trim());
            if (session == null)
            {
                return WriteMessage(ctx, 401, "Invalid or expired token");
            }
            ctx.Items[typeof(Caller)] = store.CallerOf(session);
            return next(ctx);
        }
    }
}
