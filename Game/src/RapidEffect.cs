using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled visual effect that raises named events while it plays: each spec event fires after its delay, with the
/// callbacks that FollowSpecEvent added (a name the effect lacks is added with followDelay), and the effect goes
/// back to its pool once every event has fired and its lifetime is over.
/// </summary>
public class RapidEffect : MonoBehaviour
{
    /// <summary>
    /// A named moment of the effect, raised after its delay.
    /// </summary>
    [Serializable]
    public class SpecEvent
    {
        public string name;
        public float delay;
        public Action<RapidEffect, object> onEvent;

        internal float defaultDelay = -1;
        internal bool fired;
        internal readonly List<KeyValuePair<object, Action<RapidEffect, object>>> followers = new List<KeyValuePair<object, Action<RapidEffect, object>>>();
    }

    public List<SpecEvent> specEvents = new List<SpecEvent>();

    public Sorter Sorter;

    public Quake quakeEffectOnPlay;

    public float lifetime = 1.5f;
    public float followDelay = 0.4f;

    internal BattleEffectPool pool;

    /// <summary>
    /// How many times the effect has been taken out of its pool; a use is told apart from the next one by it.
    /// </summary>
    public int PlayCount { get; private set; }

    bool playing;

    void Awake()
    {
        if (Sorter == null)
        {
            Sorter = GetComponent<Sorter>() ?? gameObject.AddComponent<Sorter>();
        }
    }

    public void FollowSpecEvent(string eventName, object data, Action<RapidEffect, object> callback)
    {
        var specEvent = specEvents.Find(e => e.name == eventName);
        if (specEvent == null)
        {
            specEvent = new SpecEvent { name = eventName, delay = followDelay };
            specEvents.Add(specEvent);
        }
        specEvent.followers.Add(new KeyValuePair<object, Action<RapidEffect, object>>(data, callback));
    }

    /// <summary>
    /// True while the effect still plays the use numbered playCount.
    /// </summary>
    public bool IsPlaying(int playCount)
    {
        return this != null && playing && PlayCount == playCount;
    }

    public void ReturnToPool()
    {
        if (pool != null)
        {
            pool.ReturnEffect(this);
        }
        else
        {
            Stopped();
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts a new use: the events get their own delays back and lose the callbacks of the last use.
    /// </summary>
    internal IEnumerator Play()
    {
        Awake();
        PlayCount++;
        playing = true;
        quakeEffectOnPlay = Quake.None;
        foreach (var specEvent in specEvents)
        {
            if (specEvent.defaultDelay < 0) specEvent.defaultDelay = specEvent.delay;
            specEvent.delay = specEvent.defaultDelay;
            specEvent.onEvent = null;
            specEvent.fired = false;
            specEvent.followers.Clear();
        }
        int playCount = PlayCount;
        // The caller sets up its callbacks in the frame it takes the effect.
        yield return null;
        float time = 0;
        while (IsPlaying(playCount))
        {
            time += Time.deltaTime;
            bool pending = false;
            foreach (var specEvent in specEvents.ToArray())
            {
                if (specEvent.fired) continue;
                if (time < specEvent.delay)
                {
                    pending = true;
                    continue;
                }
                specEvent.fired = true;
                if (specEvent.onEvent != null) specEvent.onEvent(this, null);
                foreach (var follower in specEvent.followers.ToArray())
                {
                    follower.Value(this, follower.Key);
                }
            }
            if (!pending && time >= lifetime)
            {
                ReturnToPool();
                yield break;
            }
            yield return null;
        }
    }

    internal void Stopped()
    {
        playing = false;
    }
}
