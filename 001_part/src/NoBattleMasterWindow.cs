using System;
using UnityEngine.UI;

public class NoBattleMasterWindow : Window
{
    public Action doOnOk;
    public Button okButton;
}
