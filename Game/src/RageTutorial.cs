using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial panel where both fighters' rage is counted up and then fought out. Each call restarts its animator's
/// clip, which Battle waits on.
/// </summary>
public class RageTutorial : MonoBehaviour
{
    public Animator heroRage;
    public Animator enemyRage;
    public Animator rageFight;
    public Text heroRageText;
    public Text enemyRageText;
    public Text fightText;

    void Awake()
    {
        ChildParts.Ensure(this, ref heroRageText, "HeroRage");
        ChildParts.Ensure(this, ref enemyRageText, "EnemyRage");
        ChildParts.Ensure(this, ref fightText, "Fight");
    }

    public void SetHeroRage(int rage)
    {
        Awake();
        heroRageText.text = "Your rage " + rage;
        heroRage.Play("Rage", 0, 0);
    }

    public void SetEnemyRage(int rage)
    {
        Awake();
        enemyRageText.text = "Enemy rage " + rage;
        enemyRage.Play("Rage", 0, 0);
    }

    public void RagesFight(int playerRage, int enemyRage)
    {
        Awake();
        fightText.text = string.Format("Rage {0} against {1}", playerRage, enemyRage);
        rageFight.Play("Fight", 0, 0);
    }
}
