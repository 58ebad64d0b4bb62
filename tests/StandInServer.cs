using System.Linq;
using Microsoft.AspNetCore.Builder;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Starts the stand-in servers once on a free port and points the named hosts at it.</summary>
    static class StandInServer
    {
        static string s_Url;

        public static string Start()
        {
            if (s_Url != null) return s_Url;
            var app = Servers.ServersApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            app.StartAsync().GetAwaiter().GetResult();
            s_Url = app.Urls.First();
            StandInSettings.Hosts["public.cloud.example"] = s_Url;
            StandInSettings.Hosts["8.8.8.8"] = "127.0.0.1";
            StandInSettings.Hosts["support.example"] = s_Url;
            return s_Url;
        }
    }
}
