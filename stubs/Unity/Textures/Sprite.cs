// Stand-in for UnityEngine.Sprite (Unity engine, not available here): a blank sprite.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
