using System;
using UnityEngine;

/// <summary>
/// A speech balloon over a fighter (or the tutorial's) showing text, an emoji icon or the move status.
/// </summary>
public class Baloon : MonoBehaviour
{
    public bool IsVisible { get; private set; }

    public BaloonContentType ContentType { get; private set; }

    public void SetMessage(string message)
    {
        throw new NotImplementedException();
    }

    public void SetMessageKeyAndLocalize(string key)
    {
        throw new NotImplementedException();
    }

    public void SetEmojiIcon(int emojiId)
    {
        throw new NotImplementedException();
    }

    public void SetMovePerformedInfo(bool moved)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// A negative delay shows the balloon at once.
    /// </summary>
    public void Show(float delay = -1f)
    {
        throw new NotImplementedException();
    }

    public void Hide(float delay = 0f)
    {
        throw new NotImplementedException();
    }
}
