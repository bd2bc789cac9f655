/*
 * Each frame, in the editor as well as in play mode, measures the box around all active direct
 * children, adds padding, and can apply the result to this RectTransform's width, height or both.
 */
using UnityEngine;

namespace UserInterface.Utility
{
    /// <summary>
    /// Lets the layout update while the scene is edited, not only in play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class SizeFitter : MonoBehaviour
    {
        [SerializeField]
        private bool        m_AutoSizeWidth;

        [SerializeField]
        private bool        m_AutoSizeHeight;

        [SerializeField]
        private Vector2     m_Padding;

        private void Update()
        {
            // A new Rect starts at zero with zero size, so the bounds always include this object's
            // local origin.
            Rect bounds = new Rect();

            foreach (RectTransform child in transform)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    // The child's corners, placed relative to the parent through its anchored
                    // position and pivot-relative rect.
                    Vector2 childMin = child.anchoredPosition + child.rect.min;
                    Vector2 childMax = child.anchoredPosition + child.rect.max;

                    if (childMin.x < bounds.xMin) bounds.xMin = childMin.x;
                    if (childMin.y < bounds.yMin) bounds.yMin = childMin.y;

                    if (childMax.x > bounds.xMax) bounds.xMax = childMax.x;
                    if (childMax.y > bounds.yMax) bounds.yMax = childMax.y;
                }
            }

            // Padding adds to the full width and height once, which moves only the max edges; it
            // is not applied per side.
            bounds.size += m_Padding;

            if (m_AutoSizeWidth)
            {
                GetComponent<RectTransform>().SetSizeWithCurrentAnchors(
                    RectTransform.Axis.Horizontal, bounds.width);
            }

            if (m_AutoSizeHeight)
            {
                GetComponent<RectTransform>().SetSizeWithCurrentAnchors(
                    RectTransform.Axis.Vertical, bounds.height);
            }
        }
    }
}
