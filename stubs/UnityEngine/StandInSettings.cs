// Part of the Unity engine stand-in, not a Unity type: the host map. The hosts that the code names
// are reached at addresses on this machine, read from the setting UNITY_HOSTS
// ("host=address;host=address"); an address may be a base URL ("http://127.0.0.1:5080") or a host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class StandInSettings
    {
        public const string DefaultHosts = "public.cloud.example=http://127.0.0.1:5080;invoices.example=http://127.0.0.1:5080;support.example=http://127.0.0.1:5080;8.8.8.8=127.0.0.1";

        public static Dictionary<string, string> Hosts { get; } = Parse(Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? DefaultHosts);

        static Dictionary<string, string> Parse(string text)
        {
            return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Split(new[] { '=' }, 2))
                .ToDictionary(e => e[0].Trim(), e => e[1].Trim(), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Points a URL whose host is in the map at the mapped address.</summary>
        public static string MapUrl(string url)
        {
            Uri uri;
            string target;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !Hosts.TryGetValue(uri.Host, out target)) return url;
            Uri baseUri;
            if (!Uri.TryCreate(target, UriKind.Absolute, out baseUri) || baseUri.Scheme.Length < 3)
                return new UriBuilder(uri) { Host = target }.Uri.ToString();
            return new UriBuilder(uri) { Scheme = baseUri.Scheme, Host = baseUri.Host, Port = baseUri.Port }.Uri.ToString();
        }

        /// <summary>The host or address that a named host is reached at.</summary>
        public static string MapHost(string host)
        {
            string target;
            if (!Hosts.TryGetValue(host, out target)) return host;
            Uri uri;
            return Uri.TryCreate(target, UriKind.Absolute, out uri) && uri.Scheme.Length > 2 ? uri.Host : target;
        }
    }
}
