// Stand-in for UnityEngine.UI.ScrollRect, CanvasScaler and LayoutRebuilder (Unity UI, not available here): values only, no layout.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [field: SerializeField] public float verticalNormalizedPosition { get; set; } = 1.0f;
    }

    public class CanvasScaler : UIBehaviour
    {
        [field: SerializeField] public Vector2 referenceResolution { get; set; } = new Vector2(1920, 1080);
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
