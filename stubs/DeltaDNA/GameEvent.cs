// Stand-in for DeltaDNA's GameEvent: an analytics event's name and parameters.
namespace DeltaDNA
{
    public class GameEvent
    {
        public GameEvent(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public Params parameters { get; } = new Params();

        public GameEvent AddParam(string key, object value)
        {
            parameters.Add(key, value);
            return this;
        }
    }
}
