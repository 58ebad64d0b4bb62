using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of the battle's visual effects, by effect name. Effects are made from the prefabs the scene gives; a name
/// without a prefab gets a blank effect, standing for art that raises the moments the battle follows (Damage,
/// DamageMoment, ShotMoment, BecomeHealed) and carries the component the battle reads from it.
/// An effect plays on the pool's clock, so it keeps playing when the object it is put on is hidden.
/// </summary>
public class BattleEffectPool : NamedPool<RapidEffect>
{
    public float blankMomentDelay = 0.4f;
    public float blankLifetime = 1.5f;

    static readonly string[] BlankMoments = { "Damage", "DamageMoment", "ShotMoment", "BecomeHealed" };

    static readonly Dictionary<string, Type> BlankComponents = new Dictionary<string, Type>
    {
        { "Arrows 1", typeof(ArrowRain) },
        { "LightningCloud", typeof(LightningCloud) },
        { "DragonBreath", typeof(DragonBreath) },
    };

    public RapidEffect GetEffect(string effectName, Vector3 position, Transform parent)
    {
        var effect = Take(effectName, position, parent);
        effect.transform.localScale = new Vector3(1, 1, 1);
        Run(effect, effect.Play());
        return effect;
    }

    public void ReturnEffect(RapidEffect effect)
    {
        if (effect == null || !active.Contains(effect)) return;
        effect.Stopped();
        Put(effect);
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

    protected override void OnMade(RapidEffect effect)
    {
        effect.pool = this;
    }

    protected override void OnBlankMade(RapidEffect prefab)
    {
        prefab.lifetime = blankLifetime;
        foreach (var moment in BlankMoments)
        {
            prefab.specEvents.Add(new RapidEffect.SpecEvent { name = moment, delay = blankMomentDelay });
        }
        Type component;
        if (BlankComponents.TryGetValue(prefab.name, out component)) prefab.gameObject.AddComponent(component);
    }
}
