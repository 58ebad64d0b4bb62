using System;
using UnityEngine;

/// <summary>
/// The storm cloud effect: it calls onFlashInClouds and then onRay with its data.
/// </summary>
public class LightningCloud : MonoBehaviour
{
    public object data;

    public Action<object, LightningCloud> onFlashInClouds;

    public Action<object> onRay;
}
