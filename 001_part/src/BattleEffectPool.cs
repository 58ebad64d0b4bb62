using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of the battle's visual effects, by effect name. Effects are made from the prefabs the scene gives; a name
/// without a prefab gets a blank effect, standing for art that raises the moments the battle follows (Damage,
/// DamageMoment, ShotMoment, BecomeHealed) and carries the component the battle reads from it.
/// An effect plays on the pool's clock, so it keeps playing when the object it is put on is hidden.
/// </summary>
public class BattleEffectPool : MonoBehaviour
{
    public List<RapidEffect> prefabs = new List<RapidEffect>();
    public float blankMomentDelay = 0.4f;
    public float blankLifetime = 1.5f;

    static readonly string[] BlankMoments = { "Damage", "DamageMoment", "ShotMoment", "BecomeHealed" };

    static readonly Dictionary<string, Type> BlankComponents = new Dictionary<string, Type>
    {
        { "Arrows 1", typeof(ArrowRain) },
        { "LightningCloud", typeof(LightningCloud) },
        { "DragonBreath", typeof(DragonBreath) },
    };

    readonly Dictionary<string, Stack<RapidEffect>> free = new Dictionary<string, Stack<RapidEffect>>();
    readonly List<RapidEffect> active = new List<RapidEffect>();

    public RapidEffect GetEffect(string effectName, Vector3 position, Transform parent)
    {
        RapidEffect effect = null;
        Stack<RapidEffect> stack;
        if (free.TryGetValue(effectName, out stack))
        {
            while (effect == null && stack.Count > 0) effect = stack.Pop();
        }
        if (effect == null)
        {
            effect = Instantiate(GetPrefab(effectName));
            effect.name = effectName;
            effect.pool = this;
        }
        effect.transform.SetParent(parent, false);
        effect.transform.position = position;
        effect.transform.localScale = new Vector3(1, 1, 1);
        effect.gameObject.SetActive(true);
        active.Add(effect);
        var clock = isActiveAndEnabled ? (MonoBehaviour)this : effect;
        clock.StartCoroutine(effect.Play());
        return effect;
    }

    public void ReturnEffect(RapidEffect effect)
    {
        if (effect == null || !active.Remove(effect)) return;
        effect.Stopped();
        effect.gameObject.SetActive(false);
        effect.transform.SetParent(transform, false);
        Stack<RapidEffect> stack;
        if (!free.TryGetValue(effect.name, out stack))
        {
            free[effect.name] = stack = new Stack<RapidEffect>();
        }
        stack.Push(effect);
    }

    /// <summary>
    /// The playing effects of that name, as a list of its own.
    /// </summary>
    public List<GameObject> GetActiveObjects(string effectName)
    {
        active.RemoveAll(e => e == null);
        return active.FindAll(e => e.name == effectName).ConvertAll(e => e.gameObject);
    }

    public void ReturnObjectToPool(GameObject item)
    {
        if (item != null) ReturnEffect(item.GetComponent<RapidEffect>());
    }

    public void ReturnAllObjects()
    {
        active.RemoveAll(e => e == null);
        foreach (var effect in active.ToArray()) ReturnEffect(effect);
    }

    RapidEffect GetPrefab(string effectName)
    {
        var prefab = prefabs.Find(p => p != null && p.name == effectName);
        if (prefab != null) return prefab;
        var go = new GameObject(effectName);
        go.transform.SetParent(transform, false);
        go.SetActive(false);
        prefab = go.AddComponent<RapidEffect>();
        prefab.lifetime = blankLifetime;
        foreach (var moment in BlankMoments)
        {
            prefab.specEvents.Add(new RapidEffect.SpecEvent { name = moment, delay = blankMomentDelay });
        }
        Type component;
        if (BlankComponents.TryGetValue(effectName, out component)) go.AddComponent(component);
        prefabs.Add(prefab);
        return prefab;
    }
}
