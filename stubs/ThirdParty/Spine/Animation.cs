// Stand-in for spine-csharp (Spine.Animation): a named animation that plays for a set time and
// raises its events when that time is up.
namespace Spine
{
    public class Animation
    {
        internal readonly float duration;
        internal readonly EventData[] events;

        internal Animation(string name, float duration, EventData[] events)
        {
            Name = name;
            this.duration = duration;
            this.events = events;
        }

        public string Name { get; private set; }
    }
}
