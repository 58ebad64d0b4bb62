// Stand-in for spine-csharp (Spine.EventData): the name of an event keyed into an animation.
namespace Spine
{
    public class EventData
    {
        public string name;

        internal EventData(string name)
        {
            this.name = name;
        }
    }
}
