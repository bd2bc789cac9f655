/*
 * Drives one editable row in an alias list. Initialize stores the id, the name and two callbacks,
 * and sets the starting state of the buttons. The Image on the input field serves as the edit-mode
 * flag: Edit toggles it, and Cancel and a successful Save clear it. Save writes the typed name
 * into aliasName before calling the owner's save callback, and rolls the name back if that
 * callback returns false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Tab
{
    public class ListBoxItem_Alias: MonoBehaviour
    {
        public delegate bool OnAliasCallback(ListBoxItem_Alias aliasItem);

        [SerializeField]
        private InputField m_InputAlias;

        [SerializeField]
        private Button m_BtnEdit;

        [SerializeField]
        private Button m_BtnCancel;

        [SerializeField]
        private Button m_BtnSave;

        [SerializeField]
        private Button m_BtnRemove;

        public uint aliasID { get; private set; }

        public string aliasName { get; private set; }

        private OnAliasCallback m_OnSaveCB;

        private OnAliasCallback m_OnRemoveCB;

        public void Initialize(uint aliasID, string aliasName, OnAliasCallback onSaveCB, OnAliasCallback onRemoveCB)
        {
            // Only the save callback is required; a null remove callback is allowed, and
            // OnClick_Remove then does nothing.
            if (onSaveCB == null)
                throw new ArgumentNullException("onSaveCB");

            this.aliasID    = aliasID;
            this.aliasName  = aliasName;

            m_OnSaveCB      = onSaveCB;
            m_OnRemoveCB    = onRemoveCB;

            m_InputAlias.text = aliasName;

            // An id of 0 marks the dummy row. Its input image is shown from the start, while Edit
            // and Remove stay disabled.
            bool isDummy    = aliasID == 0;

            // Is this the Dummy alias item?
            m_InputAlias.GetComponent<Image>().enabled = isDummy;
            m_BtnEdit.gameObject.SetActive(true);
            m_BtnEdit.interactable = !isDummy;
            m_BtnCancel.gameObject.SetActive(false);
            m_BtnSave.interactable = false;
            m_BtnRemove.interactable = !isDummy;
        }

        public void OnClick_Save()
        {
            if (m_InputAlias.text.Length == 0)
            {
                Dialogs.InfoDialog.Create("Alias must contain at least 1 character.", "OK", null);
                return;
            }

            string oldAliasName = aliasName;
            aliasName = m_InputAlias.text;

            // The callback sees the new name through aliasName. If it returns false, both the
            // property and the field go back to the old text, and edit mode stays on.
            if (m_OnSaveCB(this))
            {
                SetEditMode(false);
            }
            else
            {
                aliasName = oldAliasName;
                m_InputAlias.text = oldAliasName;
            }
        }

        public void OnClick_Edit()
        {
            // A visible image means the row is editing, so this flips the mode. Turning it off
            // this way keeps any typed text, unlike Cancel.
            bool isEditing = !m_InputAlias.GetComponent<Image>().enabled;
            
            SetEditMode(isEditing);
        }

        public void OnClick_Cancel()
        {
            m_InputAlias.text = aliasName;

            SetEditMode(false);
        }

        private void SetEditMode(bool isEditing)
        {
            m_InputAlias.GetComponent<Image>().enabled = isEditing;
            m_BtnEdit.interactable = true;
            m_BtnEdit.gameObject.SetActive(!isEditing);
            m_BtnCancel.gameObject.SetActive(isEditing);
            m_BtnSave.interactable = isEditing;
        }

        public void OnClick_Remove()
        {
            m_OnRemoveCB?.Invoke(this);
        }

        public void OnValueChanged_Alias()
        {
            // Any non-empty text enables Save, even outside edit mode.
            m_BtnSave.interactable = m_InputAlias.text.Length > 0;
        }
    }
}
