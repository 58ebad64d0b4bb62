using System;

public class BattleAdminDestroyedWindow : Window
{
    public Action doOnOk;
}
