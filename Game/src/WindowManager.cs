using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Opens, finds and closes the popup windows and reports each opening and closing.
/// </summary>
public class WindowManager : SingletonMonoBehaviour<WindowManager>
{
    public Action<Window> onWindowOpened;
    public Action<Window> onWindowClosed;

    /// <summary>
    /// Activates the scene's window of that type, opens it and reports it.
    /// </summary>
    public T Open<T>() where T : Window
    {
        T window = GetWindow<T>();
        if (window == null)
        {
            Debug.LogError("WINDOW_NOT_FOUND_" + typeof(T).Name);
            return null;
        }
        window.gameObject.SetActive(true);
        window.OnOpen();
        if (onWindowOpened != null)
        {
            onWindowOpened(window);
        }
        return window;
    }

    /// <summary>
    /// The window of that type, open or not; null when the scene has none.
    /// </summary>
    public T GetWindow<T>() where T : Window
    {
        return Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();
    }

    public bool IsWindowOpened<T>() where T : Window
    {
        T window = GetWindow<T>();
        return window != null && window.gameObject.activeInHierarchy;
    }

    public void Close<T>() where T : Window
    {
        T window = GetWindow<T>();
        if (window != null && window.gameObject.activeSelf)
        {
            window.Close();
        }
    }

    public bool IsAnyWindowOpened()
    {
        return GetOpenedWindows().Count > 0;
    }

    /// <summary>
    /// Returns a new list, which the caller may change.
    /// </summary>
    public List<Window> GetOpenedWindows()
    {
        return FindObjectsOfType<Window>().ToList();
    }
}
