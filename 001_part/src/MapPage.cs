using System;
using UnityEngine;

public class MapPage : MonoBehaviour, IPage
{
    public void Init()
    {
        throw new NotImplementedException();
    }

    public Transform GetScalableBack()
    {
        throw new NotImplementedException();
    }

    public void Start()
    {
        throw new NotImplementedException();
    }

    public void UpdateSupportReplyNitifications(int count)
    {
        throw new NotImplementedException();
    }
}
