using UnityEngine;

/// <summary>
/// The battle scene's camera rig.
/// </summary>
public class BattleCamera : MonoBehaviour
{
}
