// Stand-in for BestHTTP (BestHTTP.OnRequestFinishedDelegate): the callback of a request; the
// response is null when none came.
namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
}
