// Stand-in for the company's REST API + SignalR hub: expense reports and entries (multipart bodies with
// the receipt photo), expense lists and the kilometre rate. Paths are relative to {server}/{env}/api/;
// all need a Bearer token.
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using QuataTix.Server.Wire;

namespace QuataTix.Server
{
    public static class EndpointsExpenses
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapGet("expenses/paged", (HttpContext ctx, string type, int? pageSize, int? page, bool? sortReceiptsAscending, Store store) =>
                store.PagedExpenseReports(ServerHost.CallerOf(ctx), type, pageSize ?? 10, page ?? 1, sortReceiptsAscending ?? false));

            api.MapGet("expense-types", (HttpContext ctx, Store store) => store.ExpenseTypes(ServerHost.CallerOf(ctx)));

            api.MapGet("expense-locales", (HttpContext ctx, Store store) => store.ExpenseLocales(ServerHost.CallerOf(ctx)));

            api.MapGet("expense-payment-sources", (HttpContext ctx, Store store) => store.PaymentSources(ServerHost.CallerOf(ctx)));

            api.MapGet("expenses/get-kilometer-calculation-rate", (HttpContext ctx, Store store) => store.KilometerRate(ServerHost.CallerOf(ctx)));

            api.MapGet("expenses/{expenseId:int}", (HttpContext ctx, int expenseId, Store store) => store.GetExpense(ServerHost.CallerOf(ctx), expenseId));

            api.MapGet("expenses/submit-for-approval/{reportId:int}", (HttpContext ctx, int reportId, Store store) =>
            {
                store.SubmitExpenseReport(ServerHost.CallerOf(ctx), reportId);
                return new MessageResponse { Message = "The expense report was submitted for approval" };
            });

            api.MapPost("expenses", async (HttpContext ctx, Store store) =>
            {
                var c = ServerHost.CallerOf(ctx);
                var entry = store.CreateExpenseReport(c, await ReadForm(ctx.Request));
                return store.GetExpense(c, entry.Id);
            });

            api.MapPost("expenses/entry", async (HttpContext ctx, Store store) =>
            {
                var c = ServerHost.CallerOf(ctx);
                var entry = store.AddExpenseEntry(c, await ReadForm(ctx.Request));
                return store.GetExpense(c, entry.Id);
            });

            api.MapPut("expenses/entry", async (HttpContext ctx, Store store) =>
            {
                var c = ServerHost.CallerOf(ctx);
                var entry = store.UpdateExpenseEntry(c, await ReadForm(ctx.Request));
                return store.GetExpense(c, entry.Id);
            });
        }

        /// <summary>
        /// Reads multipart/form-data by hand: the app's .NET HttpClient writes names unquoted
        /// (name=expenseType[id]) and the file as filename=Receipt.jpg; filename*=utf-8''Receipt.jpg.
        /// A part with a file name, or named "receipt", is the receipt.
        /// </summary>
        public static async Task<ExpenseForm> ReadForm(HttpRequest request)
        {
            if (!MediaTypeHeaderValue.TryParse(request.ContentType, out var mediaType)
                || !mediaType.MediaType.Equals("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                throw new StoreException(400, "A multipart/form-data body is expected");
            }
            var boundary = HeaderUtilities.RemoveQuotes(mediaType.Boundary).Value;
            if (string.IsNullOrEmpty(boundary))
            {
                throw new StoreException(400, "The multipart boundary is missing");
            }
            var form = new ExpenseForm();
            var reader = new MultipartReader(boundary, request.Body);
            try
            {
                await ReadSections(reader, form);
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException)
            {
                throw new StoreException(400, "Malformed multipart body: " + e.Message.Trim());
            }
            return form;
        }

        private static async Task ReadSections(MultipartReader reader, ExpenseForm form)
        {
            MultipartSection section;
            while ((section = await reader.ReadNextSectionAsync()) != null)
            {
                var disposition = section.ContentDisposition ?? "";
                var name = DispositionParameter(disposition, "name") ?? "";
                var fileName = DispositionParameter(disposition, "filename*") ?? DispositionParameter(disposition, "filename");
                using var buffer = new MemoryStream();
                await section.Body.CopyToAsync(buffer);
                if (fileName != null || name.Equals("receipt", StringComparison.OrdinalIgnoreCase))
                {
                    form.Receipt = buffer.ToArray();
                    form.ReceiptFileName = fileName;
                }
                else
                {
                    form.Fields[name] = Encoding.UTF8.GetString(buffer.ToArray());
                }
            }
        }

        /// <summary>A parameter of a Content-Disposition value, quoted or not; "filename*" is RFC 5987 decoded.</summary>
        public static string DispositionParameter(string disposition, string parameter)
        {
            foreach (var part in SplitParameters(disposition))
            {
                var eq = part.IndexOf('=');
                if (eq <= 0 || !part.Substring(0, eq).Trim().Equals(parameter, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var value = part.Substring(eq + 1).Trim();
                if (value.Length >= 2 && value[0] == '"' && value[^1] == '"')
                {
                    value = value.Substring(1, value.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
                }
                if (parameter.EndsWith("*"))
                {
                    var quote = value.IndexOf("''", StringComparison.Ordinal);
                    value = Uri.UnescapeDataString(quote >= 0 ? value.Substring(quote + 2) : value);
                }
                return value;
            }
            return null;
        }

        private static IEnumerable<string> SplitParameters(string value)
        {
            var current = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < value.Length; i++)
            {
                var ch = value[i];
                if (ch == '"' && (i == 0 || value[i - 1] != '\\'))
                {
                    quoted = !quoted;
                }
                if (ch == ';' && !quoted)
                {
                    yield return current.ToString();
                    current.Clear();
                }
                else
                {
                    current.Append(ch);
                }
            }
            yield return current.ToString();
        }
    }
}
