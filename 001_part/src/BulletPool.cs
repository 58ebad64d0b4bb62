using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of the projectiles, by bullet name. A name without a prefab gets a blank bullet (art left out).
/// Bullets fly on the pool's clock, so a bullet keeps flying when the object it is put under is hidden.
/// </summary>
public class BulletPool : MonoBehaviour
{
    public List<Bullet> prefabs = new List<Bullet>();

    readonly Dictionary<string, Stack<Bullet>> free = new Dictionary<string, Stack<Bullet>>();
    readonly List<Bullet> active = new List<Bullet>();

    public Bullet GetBullet(string bulletName, Vector3 from, Vector3 to, object data, Transform parent = null)
    {
        Bullet bullet = null;
        Stack<Bullet> stack;
        if (free.TryGetValue(bulletName, out stack))
        {
            while (bullet == null && stack.Count > 0) bullet = stack.Pop();
        }
        if (bullet == null)
        {
            bullet = Instantiate(GetPrefab(bulletName));
            bullet.name = bulletName;
            bullet.pool = this;
        }
        bullet.onRichTarget = null;
        bullet.transform.SetParent(parent, false);
        bullet.transform.position = from;
        bullet.gameObject.SetActive(true);
        active.Add(bullet);
        var clock = isActiveAndEnabled ? (MonoBehaviour)this : bullet;
        clock.StartCoroutine(bullet.Fly(from, to, data));
        return bullet;
    }

    internal void ReturnBullet(Bullet bullet)
    {
        if (bullet == null || !active.Remove(bullet)) return;
        bullet.gameObject.SetActive(false);
        bullet.transform.SetParent(transform, false);
        Stack<Bullet> stack;
        if (!free.TryGetValue(bullet.name, out stack))
        {
            free[bullet.name] = stack = new Stack<Bullet>();
        }
        stack.Push(bullet);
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

    Bullet GetPrefab(string bulletName)
    {
        var prefab = prefabs.Find(p => p != null && p.name == bulletName);
        if (prefab != null) return prefab;
        var go = new GameObject(bulletName);
        go.transform.SetParent(transform, false);
        go.SetActive(false);
        prefab = go.AddComponent<Bullet>();
        prefabs.Add(prefab);
        return prefab;
    }
}
