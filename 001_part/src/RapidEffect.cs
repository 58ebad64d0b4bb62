using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled visual effect that raises named events while it plays.
/// </summary>
public class RapidEffect : MonoBehaviour
{
    /// <summary>
    /// A named moment of the effect, raised after its delay.
    /// </summary>
    public class SpecEvent
    {
        public string name;
        public float delay;
        public Action<RapidEffect, object> onEvent;
    }

    public List<SpecEvent> specEvents = new List<SpecEvent>();

    public Sorter Sorter;

    public Quake quakeEffectOnPlay;

    public void FollowSpecEvent(string eventName, object data, Action<RapidEffect, object> callback)
    {
        throw new NotImplementedException();
    }
}
