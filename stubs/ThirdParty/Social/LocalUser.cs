// Part of the stand-in for the Unity engine's social API, not a Unity type: the local user, never
// signed in; Authenticate answers false at once. Its id and state are Unity's defaults for a user
// who hasn't signed in.
using System;

namespace UnityEngine.SocialPlatforms
{
    internal sealed class LocalUser : ILocalUser
    {
        public bool authenticated { get { return false; } }
        public string id { get { return "0"; } }
        public UserState state { get { return UserState.Offline; } }

        public void Authenticate(Action<bool> callback)
        {
            if (callback != null) callback(false);
        }
    }
}
