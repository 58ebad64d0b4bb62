// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform): nobody is ever signed in, so
// signing out changes nothing.
namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static readonly PlayGamesPlatform s_Instance = new PlayGamesPlatform();

        PlayGamesPlatform() { }

        public static PlayGamesPlatform Instance { get { return s_Instance; } }

        public void SignOut() { }
    }
}
