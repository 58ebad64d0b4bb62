// Part of the Facebook SDK stand-in, not an SDK type: the only login answer it gives, cancelled.
namespace Facebook.Unity
{
    internal sealed class LoginResult : ILoginResult
    {
        public bool Cancelled { get { return true; } }
        public string Error { get { return null; } }
    }
}
