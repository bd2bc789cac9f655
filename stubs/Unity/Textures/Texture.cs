// Stand-in for UnityEngine.Texture and TextureWrapMode (Unity engine, not available here): an image's size and wrap mode.
namespace UnityEngine
{
    /// <summary>
    /// Only Repeat and Clamp exist in this stub; Unity's TextureWrapMode also has Mirror and
    /// MirrorOnce.
    /// </summary>
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }
}
