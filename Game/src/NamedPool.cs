using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of the battle's objects, by name. A name is made from the prefab of that name; a name without a prefab
/// gets a blank prefab (art left out). Objects play on the pool's clock, so they keep on when the object they are
/// put under is hidden; a returned object waits, inactive under the pool, for the next take of its name.
/// </summary>
public abstract class NamedPool<T> : MonoBehaviour where T : MonoBehaviour
{
    public List<T> prefabs = new List<T>();

    readonly Dictionary<string, Stack<T>> free = new Dictionary<string, Stack<T>>();
    protected readonly List<T> active = new List<T>();

    /// <summary>
    /// An active object of that name at position under parent: a returned one, or a new copy of its prefab.
    /// </summary>
    protected T Take(string objectName, Vector3 position, Transform parent)
    {
        T item = null;
        Stack<T> stack;
        if (free.TryGetValue(objectName, out stack))
        {
            while (item == null && stack.Count > 0) item = stack.Pop();
        }
        if (item == null)
        {
            item = Instantiate(GetPrefab(objectName));
            item.name = objectName;
            OnMade(item);
        }
        item.transform.SetParent(parent, false);
        item.transform.position = position;
        item.gameObject.SetActive(true);
        active.Add(item);
        return item;
    }

    /// <summary>
    /// Runs routine on the pool's clock, or on the object's while the pool is inactive.
    /// </summary>
    protected void Run(T item, IEnumerator routine)
    {
        var clock = isActiveAndEnabled ? (MonoBehaviour)this : item;
        clock.StartCoroutine(routine);
    }

    /// <summary>
    /// Puts an object in use back, inactive under the pool; false for one that is not in use.
    /// </summary>
    protected bool Put(T item)
    {
        if (item == null || !active.Remove(item)) return false;
        item.gameObject.SetActive(false);
        item.transform.SetParent(transform, false);
        Stack<T> stack;
        if (!free.TryGetValue(item.name, out stack))
        {
            free[item.name] = stack = new Stack<T>();
        }
        stack.Push(item);
        return true;
    }

    /// <summary>
    /// A new copy of a prefab is told its pool.
    /// </summary>
    protected abstract void OnMade(T item);

    /// <summary>
    /// What a blank prefab gets besides its component.
    /// </summary>
    protected virtual void OnBlankMade(T prefab)
    {
    }

    T GetPrefab(string objectName)
    {
        var prefab = prefabs.Find(p => p != null && p.name == objectName);
        if (prefab != null) return prefab;
        var go = new GameObject(objectName);
        go.transform.SetParent(transform, false);
        go.SetActive(false);
        prefab = go.AddComponent<T>();
        OnBlankMade(prefab);
        prefabs.Add(prefab);
        return prefab;
    }
}
