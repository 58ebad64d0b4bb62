using System;
using UnityEngine;

/// <summary>
/// The tutorial panel where both fighters' rage is counted up and then fought out.
/// </summary>
public class RageTutorial : MonoBehaviour
{
    public Animator heroRage;
    public Animator enemyRage;
    public Animator rageFight;

    public void SetHeroRage(int rage)
    {
        throw new NotImplementedException();
    }

    public void SetEnemyRage(int rage)
    {
        throw new NotImplementedException();
    }

    public void RagesFight(int playerRage, int enemyRage)
    {
        throw new NotImplementedException();
    }
}
