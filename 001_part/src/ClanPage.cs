using System;
using UnityEngine;

public class ClanPage : MonoBehaviour, IPage
{
    public void Init()
    {
        throw new NotImplementedException();
    }

    public Transform GetScalableBack()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Returns null when the page has no tab of that type.
    /// </summary>
    public T GetTab<T>()
    {
        throw new NotImplementedException();
    }

    public void UpdateChatTabMessages()
    {
        throw new NotImplementedException();
    }
}
