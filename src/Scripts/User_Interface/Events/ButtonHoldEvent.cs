/*
 * Fires the inspector-assigned hold event once the pointer has stayed down on this object for over
 * one second without the mouse moving more than 10 units from where it went down. Moving too far
 * or releasing cancels the hold, and after firing it waits for the next press.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UserInterface.Events
{
    public class ButtonHoldEvent : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private UnityEvent m_OnHold;

        private bool m_IsDown = false;
        private Vector3 m_StartPosition;
        private float m_TimeElapsed = 0.0f;

        public void OnPointerDown(PointerEventData evData)
        {
            m_IsDown = true;
            m_TimeElapsed = 0.0f;
            m_StartPosition = Input.mousePosition;
        }

        public void OnPointerUp(PointerEventData evData)
        {
            m_IsDown = false;
            m_TimeElapsed = 0.0f;
        }

        void Update()
        {
            if(m_IsDown)
            {
                if(Vector3.Distance(Input.mousePosition, m_StartPosition) > 10.0f)
                {
                    m_IsDown = false;
                    return;
                }

                // Time adds up only while held, so at 60 frames per second the event fires on
                // about the 61st frame, when the total first passes 1.0.
                m_TimeElapsed += Time.deltaTime;
                if(m_TimeElapsed > 1.0f)
                {
                    m_OnHold.Invoke();
                    m_IsDown = false;
                }
            }
        }
    }
}
