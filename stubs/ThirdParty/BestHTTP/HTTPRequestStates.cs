// Stand-in for BestHTTP (BestHTTP.HTTPRequestStates): where a request is; Finished means a response
// came, whatever its status code.
namespace BestHTTP
{
    public enum HTTPRequestStates
    {
        Initial = 0,
        Processing = 2,
        Finished = 3,
        Error = 4,
        TimedOut = 7
    }
}
