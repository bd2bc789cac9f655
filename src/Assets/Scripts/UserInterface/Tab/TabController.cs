/*
 * Slides a tab panel between a hidden and an opened layout. Open and Close only flip isOpen; each
 * Update then moves m_Progress toward 1 or 0 and lerps both the anchors and the anchored position
 * by it. Nothing moves until InitializePosition supplies the two layouts, and Show activates the
 * panel and snaps it to hidden.
 */
using UnityEngine;

namespace UserInterface.Tab
{
    public class TabController : MonoBehaviour
    {
        public Color m_tabButtonColor = Color.white;

        [SerializeField] private float m_SlideTime = 0.25f;

        private RectTransform m_RectTransform;
        private Vector2 m_OpenedPosition;
        private Vector2 m_HiddenPosition;
        private Vector2 m_OpenedAnchor;
        private Vector2 m_HiddenAnchor;
        private float m_Progress; // 0 hidden, 1 opened
        private bool m_IsPositioned;

        public bool isOpen { get; private set; }

        /// <summary>
        /// position1 is the hidden anchor and position2 the opened one; the panel snaps to the end
        /// matching isOpen, without sliding.
        /// </summary>
        public void InitializePosition(Vector2 opened, Vector2 hidden, Vector2 pivot, Vector2 position1, Vector2 position2)
        {
            m_RectTransform = GetComponent<RectTransform>();
            m_RectTransform.pivot = pivot;
            m_OpenedPosition = opened;
            m_HiddenPosition = hidden;
            m_HiddenAnchor = position1;
            m_OpenedAnchor = position2;
            m_IsPositioned = true;

            m_Progress = isOpen ? 1f : 0f;
            ApplyPosition();
        }

        public virtual void Open()
        {
            isOpen = true;
        }

        public virtual void Close()
        {
            isOpen = false;
        }

        public void Show()
        {
            gameObject.SetActive(true);
            isOpen = false;
            m_Progress = 0f;
            ApplyPosition();
        }

        protected virtual void Update()
        {
            float target = isOpen ? 1f : 0f;
            // The exact comparison works because the clamps below land on exactly 1 or 0.
            if (!m_IsPositioned || m_Progress == target)
                return;

            // Example: a 0.25 s slide at 1/60 s per frame moves 1/15 per frame and ends in 15
            // frames; a slide time of 0 gives an infinite step, which the clamp turns into a jump.
            float step = Time.deltaTime / m_SlideTime;
            m_Progress = isOpen ? Mathf.Min(m_Progress + step, 1f) : Mathf.Max(m_Progress - step, 0f);
            ApplyPosition();
        }

        private void ApplyPosition()
        {
            if (!m_IsPositioned)
                return;

            Vector2 anchor = Vector2.Lerp(m_HiddenAnchor, m_OpenedAnchor, m_Progress);
            m_RectTransform.anchorMin = anchor;
            m_RectTransform.anchorMax = anchor;
            m_RectTransform.anchoredPosition = Vector2.Lerp(m_HiddenPosition, m_OpenedPosition, m_Progress);
        }
    }
}
