using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A speech balloon over a fighter (or the tutorial's) showing text, an emoji icon or the move status.
/// Its object is active while it shows. A delayed show or hide runs on the battle's clock (the balloon's own object
/// is off while hidden); a later Show or Hide replaces a pending one. Hidden, it counts as holding an icon, so a
/// move status may take its place.
/// </summary>
public class Baloon : MonoBehaviour
{
    public Text messageText;

    Coroutine pending;
    MonoBehaviour pendingClock;

    public bool IsVisible { get; private set; }

    public BaloonContentType ContentType { get; private set; } = BaloonContentType.Icon;

    void Awake()
    {
        ChildParts.Ensure(this, ref messageText, "Message");
    }

    public void SetMessage(string message)
    {
        Awake();
        messageText.text = message;
        ContentType = BaloonContentType.Text;
    }

    public void SetMessageKeyAndLocalize(string key)
    {
        SetMessage(ChildParts.Localize(key, key));
    }

    public void SetEmojiIcon(int emojiId)
    {
        Awake();
        messageText.text = string.Format("[emoji {0}]", emojiId);
        ContentType = BaloonContentType.Icon;
    }

    public void SetMovePerformedInfo(bool moved)
    {
        Awake();
        messageText.text = moved ? "[move made]" : "[thinking]";
        ContentType = BaloonContentType.Icon;
    }

    /// <summary>
    /// A negative delay shows the balloon at once.
    /// </summary>
    public void Show(float delay = -1f)
    {
        CancelPending();
        if (delay > 0 && Schedule(delay, true)) return;
        SetShown(true);
    }

    public void Hide(float delay = 0f)
    {
        CancelPending();
        if (delay > 0 && Schedule(delay, false)) return;
        SetShown(false);
    }

    void SetShown(bool shown)
    {
        IsVisible = shown;
        if (!shown) ContentType = BaloonContentType.Icon;
        gameObject.SetActive(shown);
    }

    bool Schedule(float delay, bool show)
    {
        var battle = SingletonMonoBehaviour<Battle>.Instance;
        pendingClock = battle != null && battle.isActiveAndEnabled ? (MonoBehaviour)battle : gameObject.activeInHierarchy ? this : null;
        if (pendingClock == null) return false;
        pending = pendingClock.StartCoroutine(After(delay, show));
        return true;
    }

    IEnumerator After(float delay, bool show)
    {
        yield return new WaitForSeconds(delay);
        pending = null;
        SetShown(show);
    }

    void CancelPending()
    {
        if (pending != null && pendingClock != null) pendingClock.StopCoroutine(pending);
        pending = null;
    }
}
