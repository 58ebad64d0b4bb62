// Stand-in for Facebook's Unity SDK (Facebook.Unity.FacebookDelegate): the callback of an SDK call.
namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);
}
