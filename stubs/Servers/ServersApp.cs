// Stand-in for the servers the game talks to, as one small ASP.NET Core program on this machine.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace Servers
{
    public static class ServersApp
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        /// <summary>Builds the servers; --urls picks the address (default http://127.0.0.1:5080).</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(DefaultUrl);
            var app = builder.Build();
            CrashLogService.Map(app);
            BattleServer.Map(app);
            BattleRecords.Map(app);
            BattleEnds.Map(app);
            GameServer.Map(app);
            QuestsService.Map(app);
            SettingsService.Map(app);
            ShopService.Map(app);
            InvoiceVerifier.Map(app);
            return app;
        }
    }
}
