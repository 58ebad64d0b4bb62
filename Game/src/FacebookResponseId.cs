/// <summary>
/// The results that FacebookAdapter passes to its subscribers.
/// </summary>
public enum FacebookResponseId
{
    PLAYER_LOGIN_UPDATED,
    FRIENDS_AVATAR_UPDATED
}
