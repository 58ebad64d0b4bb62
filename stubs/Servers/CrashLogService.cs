// Stand-in for the crash-log config and report service: answers the crash reporter's
// configuration and keeps every report it receives, so that a run can read them back.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class CrashLogService
    {
        public static readonly ConcurrentDictionary<string, ConcurrentQueue<JsonElement>> Reports = new ConcurrentDictionary<string, ConcurrentQueue<JsonElement>>();

        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/config/production", (HttpContext context) => Results.Json(new Dictionary<string, string>
            {
                ["perf-events"] = context.Request.Scheme + "://" + context.Request.Host,
                ["perf-max-batch-size"] = "10",
                ["perf-seconds-per-batch"] = "1",
                ["perf-max-events"] = "100"
            }));

            app.MapPost("/api/projects/{projectId}/crash_log", async (string projectId, HttpRequest request) =>
            {
                using (var report = await JsonDocument.ParseAsync(request.Body))
                    Reports.GetOrAdd(projectId, _ => new ConcurrentQueue<JsonElement>()).Enqueue(report.RootElement.Clone());
                return Results.Ok();
            });

            app.MapGet("/api/projects/{projectId}/crash_log", (string projectId) =>
                Results.Json(Reports.TryGetValue(projectId, out var reports) ? reports.ToArray() : new JsonElement[0]));
        }
    }
}
