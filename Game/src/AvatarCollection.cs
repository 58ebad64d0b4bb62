using UnityEngine;

/// <summary>
/// The persons' face sprites by face and skin (UI/Avatars/&lt;skin&gt;_&lt;face&gt;, an enemy's drawn facing the other
/// way under UI/Avatars/Enemy), and the player's own face.
/// </summary>
public static class AvatarCollection
{
    public static Sprite PlayerFace;

    public static Sprite Get(int faceId, int? skinId, bool isEnemy, bool useDefault = true)
    {
        string path = string.Format("UI/Avatars/{0}{1}_{2}", isEnemy ? "Enemy/" : string.Empty, skinId ?? 1, faceId);
        Sprite sprite = Resources.Load<Sprite>(path);
        if (sprite == null && useDefault)
        {
            sprite = Resources.Load<Sprite>("UI/Avatars/UnknownPersonIcon");
        }
        return sprite;
    }
}
