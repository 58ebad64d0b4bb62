using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A projectile flying to its target; on arrival it calls onRichTarget with the data it was given.
/// It flies for flightTime on its pool's clock, so callbacks set in the frame it is taken are called.
/// </summary>
public class Bullet : MonoBehaviour
{
    public Action<object> onRichTarget;

    public float flightTime = 0.3f;

    internal BulletPool pool;

    internal IEnumerator Fly(Vector3 from, Vector3 to, object data)
    {
        transform.position = from;
        // The caller sets onRichTarget in the frame it takes the bullet.
        yield return null;
        for (float t = 0; t < flightTime; t += Time.deltaTime)
        {
            transform.position = Vector3.Lerp(from, to, t / flightTime);
            yield return null;
        }
        transform.position = to;
        var arrived = onRichTarget;
        onRichTarget = null;
        if (pool != null) pool.ReturnBullet(this);
        if (arrived != null) arrived(data);
    }
}
