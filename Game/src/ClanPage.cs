using System.Linq;
using UnityEngine;

/// <summary>
/// The main menu's clan page and its tabs (the chat).
/// </summary>
public class ClanPage : MonoBehaviour, IPage
{
    public Transform scalableBack;
    public ChatTab chatTab;

    public void Init()
    {
        UpdateChatTabMessages();
    }

    public Transform GetScalableBack()
    {
        return scalableBack;
    }

    /// <summary>
    /// Returns null when the page has no tab of that type.
    /// </summary>
    public T GetTab<T>()
    {
        return GetComponentsInChildren<T>(true).FirstOrDefault();
    }

    /// <summary>
    /// The chat tab shows the page's messages again.
    /// </summary>
    public void UpdateChatTabMessages()
    {
        chatTab.gameObject.SetActive(true);
    }
}
