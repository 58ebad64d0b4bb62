// Stand-in for the Unity engine's social API (UnityEngine.SocialPlatforms.ILocalUser): the player
// on this device.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string id { get; }
        UserState state { get; }
        void Authenticate(Action<bool> callback);
    }
}
