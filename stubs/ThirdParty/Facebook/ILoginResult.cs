// Stand-in for Facebook's Unity SDK (Facebook.Unity.ILoginResult): the answer to a login.
namespace Facebook.Unity
{
    public interface ILoginResult
    {
        bool Cancelled { get; }
        string Error { get; }
    }
}
