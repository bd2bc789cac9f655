// Stand-in for UnityEngine.Sprite (Unity engine, not available here): a blank sprite; texture may be null.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
    }
}
