// Stand-in for the company's REST API + SignalR hub: the hub at {server}/{env}/chatHub (anonymous, default
// negotiate). Each connection joins its environment's group; the server pushes "SyncNotifications"(string)
// to the connections that the addressee registered (deviceconnections/submit) when a notification is added,
// "refresh projects"(string) to the group when a project is created or updated,
// and "ReceiveMessage"(user, message) for SendMessage.
using Microsoft.AspNetCore.SignalR;
using QuataTix.Server.Wire;

namespace QuataTix.Server
{
    public class ChatHub : Hub
    {
        private readonly Store _store;

        public ChatHub(Store store)
        {
            _store = store;
        }

        public static string GroupOf(string env) => "env:" + (env ?? "").Trim().ToLowerInvariant();

        private string Environment => Context.Items.TryGetValue("env", out var env) ? env as string : null;

        public override async Task OnConnectedAsync()
        {
            // Long polling hands the hub a copy of the request without route values: fall back to the path.
            var http = Context.GetHttpContext();
            var env = http?.GetRouteValue("env") as string
                ?? ((http?.Request.PathBase ?? default) + (http?.Request.Path ?? default)).Value?.Split('/', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            if (env != null)
            {
                Context.Items["env"] = env;
                _store.HubConnected(env, Context.ConnectionId);
                await Groups.AddToGroupAsync(Context.ConnectionId, GroupOf(env));
            }
            await base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            if (Environment != null)
            {
                _store.HubDisconnected(Environment, Context.ConnectionId);
            }
            return base.OnDisconnectedAsync(exception);
        }

        /// <summary>The usual chat method: "ReceiveMessage"(user, message) to every connection of the environment.</summary>
        public Task SendMessage(string user, string message) =>
            Clients.Group(GroupOf(Environment)).SendAsync("ReceiveMessage", user, message);
    }
}
