using System;
using UnityEngine;

/// <summary>
/// The persons' face sprites by face and skin, and the player's own face.
/// </summary>
public static class AvatarCollection
{
    public static Sprite PlayerFace;

    public static Sprite Get(int faceId, int? skinId, bool isEnemy, bool useDefault = true)
    {
        throw new NotImplementedException();
    }
}
