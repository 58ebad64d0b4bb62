/// <summary>
/// The game's own record of one request to the game server, passed to every GameService callback.
/// </summary>
public class HttpRequest
{
}
