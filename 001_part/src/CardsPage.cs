using System;
using UnityEngine;

public class CardsPage : MonoBehaviour, IPage
{
    public void Init()
    {
        throw new NotImplementedException();
    }

    public Transform GetScalableBack()
    {
        throw new NotImplementedException();
    }

    public void UpdateWindow()
    {
        throw new NotImplementedException();
    }
}
