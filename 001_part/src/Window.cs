using System;
using UnityEngine;

/// <summary>
/// Base of every popup window that WindowManager opens and closes.
/// </summary>
public class Window : MonoBehaviour
{
    public string windowName;

    public virtual void Awake()
    {
        throw new NotImplementedException();
    }

    public virtual void OnOpen()
    {
        throw new NotImplementedException();
    }

    public virtual void OnClose()
    {
        throw new NotImplementedException();
    }

    public void Close()
    {
        throw new NotImplementedException();
    }

    protected void UpdatePositionWithKeyboard()
    {
        throw new NotImplementedException();
    }
}
