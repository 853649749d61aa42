// Stand-in for Unity's UnityEngine.UI.Outline: an outline text effect (a Shadow).
namespace UnityEngine.UI
{
    public class Outline : Shadow
    {
    }
}
