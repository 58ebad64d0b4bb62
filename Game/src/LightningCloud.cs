using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The storm cloud effect: it calls onFlashInClouds and then onRay with its data, flashDelay and rayDelay after it
/// appears (well within its effect's lifetime).
/// </summary>
public class LightningCloud : MonoBehaviour
{
    public object data;

    public Action<object, LightningCloud> onFlashInClouds;

    public Action<object> onRay;

    public float flashDelay = 0.3f;
    public float rayDelay = 0.3f;

    void OnEnable()
    {
        StartCoroutine(Strike());
    }

    IEnumerator Strike()
    {
        yield return new WaitForSeconds(flashDelay);
        var flash = onFlashInClouds;
        onFlashInClouds = null;
        if (flash != null) flash(data, this);
        yield return new WaitForSeconds(rayDelay);
        var ray = onRay;
        onRay = null;
        if (ray != null) ray(data);
    }
}
