/*
 * Fills a person's HUD widgets from values the battle code passes in. Each setter calls Awake
 * first, so the ChildParts.Ensure lookups have run before any widget is touched. Buff icons are
 * tracked by item id in a dictionary, so each buff has at most one icon to find or remove.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A person's screen HUD: nickname, health, avatar, hat, clan, cups, rage bar and buff icons.
/// </summary>
public class GlobalHUD : MonoBehaviour
{
    public RageProgress rageProgress;
    public Image playerImage;
    public Text nicknameText;
    public Text healthText;
    public Text cupsText;
    public Text clanText;
    public GameObject hatIcon;
    public BuffIcon buffIconPrefab;

    /// <summary>
    /// Maps each buff id to its icon; AddBuffIcon overwrites the entry for a repeated id.
    /// </summary>
    readonly Dictionary<BattleItem, BuffIcon> buffIcons = new Dictionary<BattleItem, BuffIcon>();

    public int HatId { get; private set; }

    /// <summary>
    /// Awake is also called by the setters, not only by Unity, so it runs the lookups more than
    /// once.
    /// </summary>
    void Awake()
    {
        ChildParts.Ensure(this, ref rageProgress, "RageProgress");
        ChildParts.Ensure(this, ref playerImage, "Avatar");
        ChildParts.Ensure(this, ref nicknameText, "Nickname");
        ChildParts.Ensure(this, ref healthText, "Health");
        ChildParts.Ensure(this, ref cupsText, "Cups");
        ChildParts.Ensure(this, ref clanText, "Clan");
        ChildParts.Ensure(this, ref hatIcon, "Hat");
    }

    internal void SetPerson(string nickname, int health, int maxHealth)
    {
        Awake();
        nicknameText.text = nickname ?? string.Empty;
        // For example, health 7 and maxHealth 10 show "Health 7/10".
        healthText.text = string.Format("Health {0}/{1}", health, maxHealth);
    }

    public void SetImage(Sprite sprite, bool isEnemy)
    {
        Awake();
        playerImage.sprite = sprite;
    }

    /// <summary>
    /// The hat shows over the drawn face; a loaded avatar photo hides it.
    /// </summary>
    public void SetHatIcon(bool avatarLoaded, int hatId, bool isPlayer)
    {
        Awake();
        HatId = hatId;
        // For example, no loaded avatar and hatId 3 shows the hat, while hatId 0 or a loaded
        // avatar hides it. HatId is kept either way.
        hatIcon.SetActive(!avatarLoaded && hatId != 0);
    }

    public void SetClan(JObject clanInfo)
    {
        Awake();
        var jName = clanInfo != null ? clanInfo["name"] : null;
        // A missing clan object, missing name or JSON null name leaves the text empty instead of
        // showing "Clan".
        clanText.text = jName != null && jName.Type != JTokenType.Null ? "Clan " + jName.Value<string>() : string.Empty;
    }

    public void SetCupsNumber(int cups)
    {
        Awake();
        // Reactivates the cups text that HideCups may have turned off.
        cupsText.gameObject.SetActive(true);
        cupsText.text = string.Format("Cups {0}", cups);
    }

    public void HideCups()
    {
        Awake();
        cupsText.gameObject.SetActive(false);
    }

    /// <summary>
    /// The icon of the buff, or null when the person has no such buff.
    /// </summary>
    public BuffIcon GetBuffIcon(BattleItem id)
    {
        BuffIcon icon;
        return buffIcons.TryGetValue(id, out icon) ? icon : null;
    }

    internal void AddBuffIcon(BattleItem id, int duration, int power, Luck luck)
    {
        // CompactHUD.NewBuffIcon builds the icon and also receives the dictionary itself.
        buffIcons[id] = CompactHUD.NewBuffIcon(this, buffIconPrefab, buffIcons, id, duration, power, luck);
    }

    internal void RemoveBuffIcon(BattleItem id)
    {
        BuffIcon icon;
        if (buffIcons.TryGetValue(id, out icon))
        {
            buffIcons.Remove(id);
            // The entry is removed first. The Unity null check then skips destroying an icon that
            // is already gone.
            if (icon != null) Destroy(icon.gameObject);
        }
    }
}
