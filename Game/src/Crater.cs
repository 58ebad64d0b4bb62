using UnityEngine;

/// <summary>
/// A crater left on the field that lasts a number of rounds; it is put away when they are over.
/// </summary>
public class Crater : MonoBehaviour
{
    public int roundsRest = 1;

    public void DecreaseRoundsRest()
    {
        roundsRest--;
        if (roundsRest <= 0)
        {
            gameObject.SetActive(false);
        }
    }
}
