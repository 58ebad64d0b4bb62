// Stand-in for spine-csharp (Spine.AnimationState): tracks of queued animations, advanced on the
// engine's frame loop by scaled time. No skeleton data ships, so every animation plays for one
// second and a one-shot animation raises the event the game's skeletons key into it ("UseItem")
// when its time is up, then End; a looping animation ends only when replaced, cleared, or followed
// by a queued one (after one cycle).
using System.Collections.Generic;
using ThirdParty;
using UnityEngine;

namespace Spine
{
    public class AnimationState
    {
        public delegate void StartEndDelegate(AnimationState state, int trackIndex);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);

        const float Duration = 1f;
        static readonly EventData[] OneShotEvents = { new EventData("UseItem") };

        readonly List<TrackEntry> tracks = new List<TrackEntry>();
        bool ticking;

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        /// <summary>Plays the animation now, ending the track's current and queued entries.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = NewEntry(trackIndex, animationName, loop, 0f);
            var old = GetCurrent(trackIndex);
            tracks[trackIndex] = entry;
            EndChain(old, trackIndex);
            return entry;
        }

        /// <summary>Queues the animation after the track's last entry: it starts once that one has played
        /// `delay` seconds, or its whole time when delay is not positive.</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var entry = NewEntry(trackIndex, animationName, loop, delay);
            var last = GetCurrent(trackIndex);
            if (last == null)
            {
                tracks[trackIndex] = entry;
                return entry;
            }
            while (last.next != null) last = last.next;
            last.next = entry;
            return entry;
        }

        /// <summary>Ends the track's current and queued entries and leaves the track empty.</summary>
        public void ClearTrack(int trackIndex)
        {
            if (trackIndex >= tracks.Count) return;
            var old = tracks[trackIndex];
            tracks[trackIndex] = null;
            EndChain(old, trackIndex);
        }

        public void ClearTracks()
        {
            for (var i = 0; i < tracks.Count; i++)
            {
                var old = tracks[i];
                tracks[i] = null;
                EndChain(old, i);
            }
        }

        TrackEntry NewEntry(int trackIndex, string animationName, bool loop, float delay)
        {
            var animation = new Animation(animationName, Duration, loop ? new EventData[0] : OneShotEvents);
            while (tracks.Count <= trackIndex) tracks.Add(null);
            if (!ticking)
            {
                ticking = true;
                FrameHook.Tick(Tick);
            }
            return new TrackEntry(animation, loop, delay);
        }

        void EndChain(TrackEntry entry, int trackIndex)
        {
            for (; entry != null; entry = entry.next) entry.OnEnd(this, trackIndex);
        }

        bool Tick()
        {
            Update(Time.deltaTime);
            ticking = tracks.Exists(t => t != null);
            return ticking;
        }

        void Update(float delta)
        {
            for (var i = 0; i < tracks.Count; i++)
            {
                var entry = tracks[i];
                if (entry == null) continue;
                entry.time += delta;
                while (entry != null && tracks[i] == entry)
                {
                    var duration = entry.animation.duration;
                    if (!entry.loop && !entry.eventsRaised && entry.time >= duration)
                    {
                        entry.eventsRaised = true;
                        foreach (var data in entry.animation.events) entry.OnEvent(this, i, new Event(data));
                        if (tracks[i] != entry) break;
                    }
                    var next = entry.next;
                    var start = next != null && next.delay > 0f ? next.delay : duration;
                    if (entry.time < start || (next == null && entry.loop)) break;
                    tracks[i] = next;
                    if (next != null) next.time = entry.time - start;
                    entry.OnEnd(this, i);
                    entry = next;
                }
            }
        }
    }
}
