using UnityEngine;

/// <summary>
/// The dragon breath effect, with the shield shown over its caster.
/// </summary>
public class DragonBreath : MonoBehaviour
{
    public GameObject personShield;
}
