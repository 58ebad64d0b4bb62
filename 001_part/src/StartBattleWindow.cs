using System;

public class StartBattleWindow : Window
{
    public void Init(string playerNickname, string enemyNickname)
    {
        throw new NotImplementedException();
    }
}
