using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The window that introduces both fighters before the first round; it closes itself showTime after Init,
/// and its closing lets the persons jump onto the field.
/// </summary>
public class StartBattleWindow : Window
{
    public Text playerNicknameText;
    public Text enemyNicknameText;
    public float showTime = 2f;

    public override void Awake()
    {
        base.Awake();
        ChildParts.Ensure(this, ref playerNicknameText, "PlayerNickname");
        ChildParts.Ensure(this, ref enemyNicknameText, "EnemyNickname");
    }

    public void Init(string playerNickname, string enemyNickname)
    {
        ChildParts.Ensure(this, ref playerNicknameText, "PlayerNickname");
        ChildParts.Ensure(this, ref enemyNicknameText, "EnemyNickname");
        playerNicknameText.text = playerNickname;
        enemyNicknameText.text = "vs " + enemyNickname;
        var battle = SingletonMonoBehaviour<Battle>.Instance;
        var clock = isActiveAndEnabled || battle == null ? (MonoBehaviour)this : battle;
        clock.StartCoroutine(CloseAfterShowTime());
    }

    IEnumerator CloseAfterShowTime()
    {
        yield return new WaitForSeconds(showTime);
        if (gameObject.activeSelf) Close();
    }
}
