using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A person's screen HUD: avatar, hat, clan, cups, rage bar and buff icons.
/// </summary>
public class GlobalHUD : MonoBehaviour
{
    public RageProgress rageProgress;
    public Image playerImage;

    public void SetImage(Sprite sprite, bool isEnemy)
    {
        throw new NotImplementedException();
    }

    public void SetHatIcon(bool avatarLoaded, int hatId, bool isPlayer)
    {
        throw new NotImplementedException();
    }

    public void SetClan(JObject clanInfo)
    {
        throw new NotImplementedException();
    }

    public void SetCupsNumber(int cups)
    {
        throw new NotImplementedException();
    }

    public void HideCups()
    {
        throw new NotImplementedException();
    }

    public BuffIcon GetBuffIcon(BattleItem id)
    {
        throw new NotImplementedException();
    }
}
