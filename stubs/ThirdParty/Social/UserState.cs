// Stand-in for the Unity engine's social API (UnityEngine.SocialPlatforms.UserState).
namespace UnityEngine.SocialPlatforms
{
    public enum UserState
    {
        Online = 0,
        Offline = 3
    }
}
