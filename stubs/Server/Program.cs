// Stand-in for the company's REST API + SignalR hub: starts the server built by ServerHost.
using QuataTix.Server;

ServerHost.Create(args).Run();
