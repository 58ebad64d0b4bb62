using System;
using UnityEngine;

/// <summary>
/// Pool of the projectiles, by bullet name.
/// </summary>
public class BulletPool : MonoBehaviour
{
    public Bullet GetBullet(string bulletName, Vector3 from, Vector3 to, object data, Transform parent = null)
    {
        throw new NotImplementedException();
    }

    public void ReturnAllObjects()
    {
        throw new NotImplementedException();
    }
}
