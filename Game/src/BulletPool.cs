using UnityEngine;

/// <summary>
/// Pool of the projectiles, by bullet name. A name without a prefab gets a blank bullet (art left out).
/// Bullets fly on the pool's clock, so a bullet keeps flying when the object it is put under is hidden.
/// </summary>
public class BulletPool : NamedPool<Bullet>
{
    public Bullet GetBullet(string bulletName, Vector3 from, Vector3 to, object data, Transform parent = null)
    {
        var bullet = Take(bulletName, from, parent);
        bullet.onRichTarget = null;
        Run(bullet, bullet.Fly(from, to, data));
        return bullet;
    }

    internal void ReturnBullet(Bullet bullet)
    {
        Put(bullet);
    }

    public void ReturnAllObjects()
    {
        StopAllCoroutines();
        active.RemoveAll(b => b == null);
        foreach (var bullet in active.ToArray())
        {
            bullet.onRichTarget = null;
            ReturnBullet(bullet);
        }
    }

    protected override void OnMade(Bullet bullet)
    {
        bullet.pool = this;
    }
}
