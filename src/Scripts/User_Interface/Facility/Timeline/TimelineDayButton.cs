/*
 * Puts a day toggle into the given toggle group, so only one day can be on, and shows the day
 * number as its label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Facility.Timeline
{
    public sealed class TimelineDayButton : MonoBehaviour
    {
        [SerializeField] private Toggle m_Toggle;
        [SerializeField] private Text m_txtDay;

        public void Initialize(ToggleGroup toggleGroup, int day)
        {
            m_Toggle.group = toggleGroup;
            m_txtDay.text = day.ToString();
        }
    }
}
