// Part of the Unity engine stand-in: UnityEngine.Networking.UnityWebRequest. Battle.EpicenterHandling.cs imports the
// namespace; no line of the game makes such a request (WWW does the HTTP).
namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
    }
}
