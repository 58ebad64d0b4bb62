using UnityEngine;

/// <summary>
/// Base of every popup window that WindowManager opens and closes.
/// </summary>
public class Window : MonoBehaviour
{
    public string windowName;

    /// <summary>
    /// A window that the scene left unnamed is named after its class.
    /// </summary>
    public virtual void Awake()
    {
        if (string.IsNullOrEmpty(windowName))
        {
            windowName = GetType().Name;
        }
    }

    public virtual void OnOpen()
    {
    }

    public virtual void OnClose()
    {
    }

    /// <summary>
    /// Closes the window, hides it and reports it to the WindowManager's subscribers.
    /// </summary>
    public void Close()
    {
        OnClose();
        gameObject.SetActive(false);
        if (WindowManager.DoesInstanceExist() && WindowManager.Instance.onWindowClosed != null)
        {
            WindowManager.Instance.onWindowClosed(this);
        }
    }

    /// <summary>
    /// Back in place once the on-screen keyboard is hidden; only mobiles have one.
    /// </summary>
    protected void UpdatePositionWithKeyboard()
    {
        if (Application.isMobilePlatform && !TouchScreenKeyboard.visible)
        {
            transform.localPosition = Vector3.zero;
        }
    }
}
