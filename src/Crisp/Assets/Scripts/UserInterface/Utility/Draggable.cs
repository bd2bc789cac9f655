/*
 * Moves this object with the pointer while it is dragged with the left mouse button. Each drag
 * event applies only the screen-space movement since the previous event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UserInterface.Utility
{
    public class Draggable: MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private Vector2 m_DragStartPosition;

        public void OnBeginDrag(PointerEventData evData)
        {
            if (evData.button != PointerEventData.InputButton.Left)
                return;

            m_DragStartPosition = evData.position;
        }

        public void OnDrag(PointerEventData evData)
        {
            if (evData.button != PointerEventData.InputButton.Left)
                return;

            Vector2 delta = evData.position - m_DragStartPosition;
            // Resetting the start point makes each delta incremental; without it, the offset would
            // add up again on every event.
            m_DragStartPosition = evData.position;
            // Adds screen-space pixel movement directly to the world position, and leaves z
            // unchanged.
            transform.position += new Vector3(delta.x, delta.y, 0.0f);
        }

        public void OnEndDrag(PointerEventData evData)
        {
        }
    }
}
