// Stand-in for the Helpshift support SDK (Helpshift.HelpshiftSdk): the support desk at the installed
// domain. The unread replies are counted by asking the support stand-in (GET
// http://<domain>/support/<user>/replies, the host mapped by the engine's host map); the FAQ is opened
// as a URL with Application.OpenURL.
using System;
using BestHTTP;
using System.Text.Json;
using UnityEngine;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        static readonly HelpshiftSdk s_Instance = new HelpshiftSdk();
        string m_Domain = "support.example";
        string m_User = "";

        HelpshiftSdk() { }

        public static HelpshiftSdk getInstance() { return s_Instance; }

        public void install(string apiKey, string domainName, string appId) { m_Domain = domainName; }

        public void login(string userIdentifier) { m_User = userIdentifier ?? ""; }

        /// <summary>Calls back on the main thread with the count of replies the user hasn't read; 0 when the desk can't be reached.</summary>
        public void requestUnreadMessagesCount(Action<int> callback)
        {
            var uri = new Uri("http://" + m_Domain + "/support/" + Uri.EscapeDataString(m_User) + "/replies");
            new HTTPRequest(uri, HTTPMethods.Get, (request, response) =>
            {
                int count = 0;
                if (response != null && response.IsSuccess) count = JsonDocument.Parse(response.DataAsText).RootElement.GetProperty("count").GetInt32();
                callback(count);
            }).Send();
        }

        public void showFAQs() { Application.OpenURL("http://" + m_Domain + "/faq"); }
    }
}
