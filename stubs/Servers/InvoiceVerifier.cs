// Stand-in for the invoice verification server (runes-invoice-verificator): it keeps every invoice it is
// sent and refuses each one, as a licence check that nothing here can pass. Its answers are
// {"status", "data", "errors":[{"code","message","data":{"invoice_id","error":{"code","description","data"}}}]},
// signed as the client checks them: FENLEREN-Communication-Group, and FENLEREN-Signature =
// hex HMAC-SHA1(group + request signature + body) with the client's key.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class InvoiceVerifier
    {
        const string Root = "/runes-invoice-verificator";
        const string ResponseStatusInvoiceWrongState = "invoice_has_wrong_state";
        static readonly byte[] s_Key = Encoding.ASCII.GetBytes("YOUR_HMAC_KEY");
        static long s_LastId;

        /// <summary>The invoices received, by invoice id.</summary>
        public static readonly ConcurrentDictionary<long, JsonObject> Invoices = new ConcurrentDictionary<long, JsonObject>();

        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet(Root + "/verify", () => Results.Text(new JsonObject { ["status"] = "request_ok" }.ToJsonString(), "application/json"));

            app.MapPost(Root + "/verify", async (HttpContext context) =>
            {
                var body = await Body(context.Request);
                if (body == null) return Signed(context, Answer("request_error", new JsonObject(), "request_error", "The body is not a JSON object", null));
                var id = Interlocked.Increment(ref s_LastId);
                var invoice = new JsonObject { ["invoice_id"] = id, ["product_id"] = body["product_id"]?.DeepClone(), ["state"] = "refused", ["request"] = body };
                Invoices[id] = invoice;
                var data = new JsonObject { ["invoice_id"] = id, ["product_id"] = body["product_id"]?.DeepClone(), ["state"] = "refused" };
                return Signed(context, Answer(ResponseStatusInvoiceWrongState, data, "invoice_refused", "The invoice is refused: the purchase is not paid", id));
            });

            app.MapPost(Root + "/commit", async (HttpContext context) =>
            {
                var body = await Body(context.Request);
                var value = body?["invoice_id"];
                if (value == null) return Signed(context, Answer("invoice_id_not_specified", new JsonObject(), "invoice_id_not_specified", "No invoice_id", null));
                long id;
                if (!long.TryParse(value.ToString(), out id)) return Signed(context, Answer("invoice_id_wrong_format", new JsonObject(), "invoice_id_wrong_format", "invoice_id is not a number", null));
                if (!Invoices.ContainsKey(id)) return Signed(context, Answer("no_invoice_found", new JsonObject(), "no_invoice_found", "No such invoice", id));
                return Signed(context, Answer(ResponseStatusInvoiceWrongState, new JsonObject { ["invoice_id"] = id, ["state"] = "refused" }, "invoice_refused", "A refused invoice can't be committed", id));
            });
        }

        static async Task<JsonObject> Body(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body, Encoding.UTF8))
            {
                try { return JsonNode.Parse(await reader.ReadToEndAsync()) as JsonObject; }
                catch (Exception) { return null; }
            }
        }

        static string Answer(string status, JsonObject data, string code, string message, long? invoiceId)
        {
            var errorData = new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["description"] = message, ["data"] = new JsonObject() } };
            if (invoiceId != null) errorData["invoice_id"] = invoiceId.Value;
            var error = new JsonObject { ["code"] = code, ["message"] = message, ["data"] = errorData };
            return new JsonObject { ["status"] = status, ["data"] = data, ["errors"] = new JsonArray(error) }.ToJsonString();
        }

        static IResult Signed(HttpContext context, string body)
        {
            var group = context.Request.Headers["FENLEREN-Communication-Group"].ToString();
            var requestSignature = context.Request.Headers["FENLEREN-Signature"].ToString();
            using (var hmac = new HMACSHA1(s_Key))
            {
                var hash = hmac.ComputeHash(Encoding.ASCII.GetBytes(group + requestSignature + body));
                context.Response.Headers["FENLEREN-Communication-Group"] = group;
                context.Response.Headers["FENLEREN-Signature"] = Convert.ToHexString(hash).ToLowerInvariant();
            }
            return Results.Text(body, "application/json");
        }
    }
}
