/*
 * Gives one timeline entry a small interface over its Toggle, its background Image and the first
 * Text found under it. The Toggle and Text are fetched on first use and cached, so callers can use
 * any member without a setup order. SetIsOnWithoutNotify changes the state without firing the
 * toggle's value-changed listeners.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Facility.Timeline
{
    public sealed class TimelineButton : MonoBehaviour
    {
        [SerializeField] private Image m_Background;

        private Toggle m_Toggle;
        private Text m_txtLabel;

        private Toggle toggle
        {
            get
            {
                if (m_Toggle == null)
                    m_Toggle = GetComponent<Toggle>();
                return m_Toggle;
            }
        }

        private Text label
        {
            get
            {
                if (m_txtLabel == null)
                    m_txtLabel = GetComponentInChildren<Text>();
                return m_txtLabel;
            }
        }

        public bool isOn
        {
            get { return toggle.isOn; }
        }

        public bool interactable
        {
            get { return toggle.interactable; }
            set { toggle.interactable = value; }
        }

        public Color backgroundColor
        {
            get { return m_Background.color; }
            set { m_Background.color = value; }
        }

        public FontStyle fontStyle
        {
            get { return label.fontStyle; }
            set { label.fontStyle = value; }
        }

        public void Initialize(ToggleGroup group, string label)
        {
            toggle.group = group;
            // this.label is the Text property; bare label is the string parameter.
            this.label.text = label;
        }

        public void SetIsOnWithoutNotify(bool isOn)
        {
            toggle.SetIsOnWithoutNotify(isOn);
        }
    }
}
