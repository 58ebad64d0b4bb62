// Stand-in for Facebook's Unity SDK (Facebook.Unity.FB): a Facebook that never logs anyone in. A login
// answers at once as cancelled, so IsLoggedIn stays false; logging out changes nothing.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsLoggedIn { get { return false; } }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (callback != null) callback(new LoginResult());
        }

        public static void LogOut() { }
    }
}
