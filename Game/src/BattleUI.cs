using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the battle screen's UI parts for Battle.
/// </summary>
public class BattleUI : SingletonMonoBehaviour<BattleUI>
{
    public BattleMenu menu;
    public TurnTimeout turnTimeout;
    public Text botBehaviourText;
    public GameObject botBehaviourRoot;
    public GameObject waitingForPlayers;
    public Transform nextRoundMessageRoot;
    public Baloon tutorialBaloon;
    public Vector3 tutorialBaloonOffset;
}
