// Stand-in for the company's REST API + SignalR hub: daily time sheets, records, weeks, check-in/out.
// Paths are relative to {server}/{env}/api/; all need a Bearer token. Writes answer the saved record
// (the app only looks at the status code).
using System.Globalization;
using QuataTix.Server.Wire;

namespace QuataTix.Server
{
    public static class EndpointsTimeSheets
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapPost("time-sheets", (HttpContext ctx, TimeSheetListSubmitModel body, Store store) =>
            {
                var c = ServerHost.CallerOf(ctx);
                return store.TimeSheetModel(c, store.CreateTimeSheet(c, body).Id);
            });

            api.MapPut("time-sheets", (HttpContext ctx, TimeSheetListSubmitModel body, Store store) =>
            {
                var c = ServerHost.CallerOf(ctx);
                return store.TimeSheetModel(c, store.UpdateTimeSheet(c, body).Id);
            });

            api.MapPost("time-sheet-details", (HttpContext ctx, TimeSheetRecordSubmitModel body, Store store) =>
            {
                var c = ServerHost.CallerOf(ctx);
                return store.RecordModel(c, store.CreateRecord(c, body).Id);
            });

            api.MapPut("time-sheet-details", (HttpContext ctx, TimeSheetRecordSubmitModel body, Store store) =>
            {
                var c = ServerHost.CallerOf(ctx);
                return store.RecordModel(c, store.UpdateRecord(c, body).Id);
            });

            api.MapPost("time-sheets/check-in-out", (HttpContext ctx, TimeSheetCheckSubmitModel body, Store store) =>
            {
                var c = ServerHost.CallerOf(ctx);
                var check = store.CheckInOut(c, body);
                return store.GetCheckInOut(c, check.Time.Date);
            });

            api.MapPut("time-sheets/check-in-out", (HttpContext ctx, TimeSheetCheckSubmitModel body, Store store) =>
            {
                var c = ServerHost.CallerOf(ctx);
                var check = store.UpdateCheckIn(c, body);
                return store.GetCheckInOut(c, check.Time.Date);
            });

            api.MapGet("time-sheets/check-in-out/{date}", (HttpContext ctx, string date, Store store) =>
                store.GetCheckInOut(ServerHost.CallerOf(ctx), RouteDate(date)));

            api.MapGet("time-sheets/submit-for-approval/{date}", (HttpContext ctx, string date, Store store) =>
            {
                var count = store.SubmitWeek(ServerHost.CallerOf(ctx), RouteDate(date));
                return new MessageResponse { Message = $"{count} time sheet(s) submitted for approval" };
            });

            api.MapGet("time-sheets/weeks/{statusId:int}", (HttpContext ctx, int statusId, Store store) =>
                store.Weeks(ServerHost.CallerOf(ctx), statusId));

            api.MapPost("time-sheets/read", (HttpContext ctx, ReadModel body, Store store) =>
                store.ReadTimeSheets(ServerHost.CallerOf(ctx), body));

            api.MapGet("time-sheets/paged/{type}/{pageSize:int}/{page:int}", (HttpContext ctx, string type, int pageSize, int page, Store store) =>
                store.PagedTimeSheets(ServerHost.CallerOf(ctx), type, pageSize, page));

            api.MapGet("time-sheets/locations", (HttpContext ctx, Store store) => store.Locations(ServerHost.CallerOf(ctx)));
        }

        /// <summary>The app puts dates in URLs as yyyy-MM-dd.</summary>
        private static DateTime RouteDate(string text) =>
            DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                ? d
                : Lenient.ClientDate(text, "date");
    }
}
