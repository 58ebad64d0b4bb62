/// <summary>
/// The requests that FacebookAdapter runs.
/// </summary>
public enum FacebookRequestId
{
    PLAYER_LOGIN,
    PLAYER_LOGOUT,
    LoadAvatar
}
