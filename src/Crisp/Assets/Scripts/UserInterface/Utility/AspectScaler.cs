/*
 * Each frame, resizes this RectTransform's width by the ratio of the screen aspect to the parent
 * CanvasScaler's reference aspect. The base for this is the width the element had at Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Utility
{
    public class AspectScaler : MonoBehaviour
    {
        private CanvasScaler    m_CanvasScaler;

        private RectTransform   m_RectTransform;

        private float designSize;

        private void Awake()
        {
            m_CanvasScaler  = GetComponentInParent<CanvasScaler>();
            m_RectTransform = GetComponent<RectTransform>();

            // The design width is captured once, so later resizes always scale from the original
            // width and never compound.
            designSize = m_RectTransform.sizeDelta.x;
        }

        private void Update()
        {
            float oldAspect = (float)Screen.width / (float)Screen.height;
            float newAspect = m_CanvasScaler.referenceResolution.x / m_CanvasScaler.referenceResolution.y;

            // Example: a 1920x1080 screen (1.778) against an 800x600 reference (1.333) gives a
            // scale of 1.333, so a design width of 300 becomes 400.
            float scale = oldAspect / newAspect;
            m_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, designSize * scale);
        }
    }
}
