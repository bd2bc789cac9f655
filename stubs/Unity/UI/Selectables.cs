// Stand-in for UnityEngine.UI.Selectable, Button, Toggle, ToggleGroup and InputField (Unity UI, not available here): widget state and events, no rendering.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Widget state sits in fields that setters change, and events fire directly; unlike Unity's
    /// Selectable, which stops the parent CanvasGroup walk at a group with ignoreParentGroups, this
    /// stub checks every parent.
    /// </summary>
    public class Selectable : UIBehaviour
    {
        [field: SerializeField] public bool interactable { get; set; } = true;

        public virtual bool IsInteractable()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                CanvasGroup group = current.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                {
                    return false;
                }
            }
            return interactable;
        }

        public virtual void Select() => EventSystem.current.SetSelectedGameObject(gameObject);

        private protected bool IsLeftClick(PointerEventData eventData)
        {
            return eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable();
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [field: SerializeField] public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsLeftClick(eventData))
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group?.m_Toggles.Remove(this);
                m_Group = value;
                if (value != null)
                {
                    OnEngineAwake();
                    if (m_IsOn)
                    {
                        value.NotifyToggleOn(this, true);
                    }
                }
            }
        }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        internal void Set(bool value, bool notify)
        {
            // Refusing to switch off the last toggle that is on returns here with no callback,
            // whereas Unity sets it back on and still invokes onValueChanged with true.
            bool keepOn = !value && m_Group != null && !m_Group.allowSwitchOff && m_Group.isActiveAndEnabled && isActiveAndEnabled && !m_Group.AnyOtherOn(this);
            if (m_IsOn == value || keepOn)
            {
                return;
            }
            m_IsOn = value;
            if (value && m_Group != null)
            {
                m_Group.NotifyToggleOn(this, notify);
            }
            if (notify)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsLeftClick(eventData))
            {
                isOn = !isOn;
            }
        }

        internal override void OnEngineAwake()
        {
            if (m_Group != null && !m_Group.m_Toggles.Contains(this))
            {
                m_Group.m_Toggles.Add(this);
            }
        }

        internal override void OnEngineDestroy() => m_Group?.m_Toggles.Remove(this);
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> m_Toggles = new List<Toggle>();

        [field: SerializeField] public bool allowSwitchOff { get; set; }

        internal bool AnyOtherOn(Toggle except) => m_Toggles.Exists(toggle => toggle != null && toggle != except && toggle.isOn);

        internal void NotifyToggleOn(Toggle toggle, bool notify)
        {
            m_Toggles.FindAll(other => other != null && other != toggle).ForEach(other => other.Set(false, notify));
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = "";

        [field: SerializeField] public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        [field: SerializeField] public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public bool isFocused => EventSystem.IsSelected(gameObject);

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string value) => SetText(value, false);

        private void SetText(string value, bool notify)
        {
            // Unlike Unity, no character limit or content validation is applied to the new text.
            if (m_Text != (value ?? ""))
            {
                m_Text = value ?? "";
                if (notify)
                {
                    onValueChanged.Invoke(m_Text);
                }
            }
        }

        public void ActivateInputField()
        {
            if (isActiveAndEnabled && IsInteractable())
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        internal void OnDeselected() => onEndEdit.Invoke(m_Text);

        internal override void OnEngineUpdate()
        {
            if (Input.GetKeyDown(KeyCode.Return) && isFocused)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }
}
