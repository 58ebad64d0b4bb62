// Stand-in for spine-csharp (Spine.TrackEntry): one animation on a track. End fires once, when the
// animation has played its time, or when it is replaced or cleared (even if it never started).
namespace Spine
{
    public class TrackEntry
    {
        public Animation animation;
        internal bool loop;
        internal float delay;
        internal float time;
        internal bool eventsRaised;
        internal TrackEntry next;

        public event AnimationState.StartEndDelegate End;
        public event AnimationState.EventDelegate Event;

        internal TrackEntry(Animation animation, bool loop, float delay)
        {
            this.animation = animation;
            this.loop = loop;
            this.delay = delay;
        }

        internal void OnEvent(AnimationState state, int trackIndex, Event e)
        {
            var handler = Event;
            if (handler != null) handler(state, trackIndex, e);
        }

        internal void OnEnd(AnimationState state, int trackIndex)
        {
            var handler = End;
            End = null;
            if (handler != null) handler(state, trackIndex);
        }
    }
}
