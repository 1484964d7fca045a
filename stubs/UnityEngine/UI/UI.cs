// Stand-in for the Unity engine's UI (not Unity's code): the two widgets that src/ reads and writes.
namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Scrollbar : Component
    {
        public float value;
    }
}
