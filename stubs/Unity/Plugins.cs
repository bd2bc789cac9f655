// Stand-in for the asset-store plugins Reko.DateTimePicker and FlexibleColorPicker (not available here): a picked value and its event.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Reko.DateTimePicker
{
    public class DateTimePicker : MonoBehaviour
    {
        [Serializable]
        public class DateTimeEvent : UnityEvent<DateTime>
        {
        }

        [field: SerializeField] public DateTimeEvent onDateTimePicked { get; private set; } = new DateTimeEvent();

        public void Pick(DateTime value)
        {
            onDateTimePicked.Invoke(value);
        }
    }
}

public class FlexibleColorPicker : MonoBehaviour
{
    public Color startingColor = Color.white;

    [field: SerializeField] public Color color { get; set; } = Color.white;
}
