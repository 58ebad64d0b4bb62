using System;
using UnityEngine;

/// <summary>
/// The clan page's chat tab.
/// </summary>
public class ChatTab : MonoBehaviour
{
    public event Action OnFriendlyBattleRequestStarted;
    public event Action OnFriendlyBattleRequestEnded;
}
