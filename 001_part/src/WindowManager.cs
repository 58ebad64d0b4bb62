using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens, finds and closes the popup windows and reports each opening and closing.
/// </summary>
public class WindowManager : SingletonMonoBehaviour<WindowManager>
{
    public Action<Window> onWindowOpened;
    public Action<Window> onWindowClosed;

    public T Open<T>() where T : Window
    {
        throw new NotImplementedException();
    }

    public T GetWindow<T>() where T : Window
    {
        throw new NotImplementedException();
    }

    public bool IsWindowOpened<T>() where T : Window
    {
        throw new NotImplementedException();
    }

    public void Close<T>() where T : Window
    {
        throw new NotImplementedException();
    }

    public bool IsAnyWindowOpened()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Returns a new list, which the caller may change.
    /// </summary>
    public List<Window> GetOpenedWindows()
    {
        throw new NotImplementedException();
    }
}
