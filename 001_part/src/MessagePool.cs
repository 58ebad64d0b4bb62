using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of on-screen messages, one pool per message kind ("System", "UseItem", "Health" ...).
/// </summary>
public class MessagePool : SingletonMonoBehaviour<MessagePool>
{
    public UIMessage GetMessage(string poolName, string text, string animationTrigger, bool system, Transform parent = null)
    {
        throw new NotImplementedException();
    }

    public void ReturnMessage(UIMessage message)
    {
        throw new NotImplementedException();
    }

    public void ReturnAllObjects()
    {
        throw new NotImplementedException();
    }

    public List<GameObject> GetActiveObjects(string poolName)
    {
        throw new NotImplementedException();
    }
}
