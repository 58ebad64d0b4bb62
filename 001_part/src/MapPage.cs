using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu's map page: the player's id, the battle buttons, the quest slots and the support-reply badge.
/// </summary>
public class MapPage : MonoBehaviour, IPage
{
    public Transform scalableBack;
    public Text playerText;
    public GameObject supportReplySign;
    public Text supportReplySignText;

    public void Init()
    {
        playerText.text = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("player_id") + " " + SingletonMonoBehaviour<Cache>.Instance.State.playerId;
    }

    public Transform GetScalableBack()
    {
        return scalableBack;
    }

    /// <summary>
    /// Shows the page anew; the support-reply badge asks the support desk again.
    /// </summary>
    public void Start()
    {
        Init();
        SingletonMonoBehaviour<HelpshiftService>.Instance.GetNotificationCount(UpdateSupportReplyNitifications);
    }

    public void UpdateSupportReplyNitifications(int count)
    {
        supportReplySign.SetActive(count > 0);
        supportReplySignText.text = count.ToString();
    }
}
