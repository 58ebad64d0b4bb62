using System;

public class BattleSelfDestroyedWindow : Window
{
    public Action doOnOk;
}
