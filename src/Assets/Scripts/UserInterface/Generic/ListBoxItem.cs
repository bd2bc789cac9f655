/*
 * Makes one ListBox entry: Create instantiates a prefab, names the object after the text and sets
 * its label, and userData carries the caller's payload.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UserInterface.Generic
{
    public class ListBoxItem : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Text m_txtLabel;

        public object userData;

        public void OnPointerClick(PointerEventData evData)
        {
            // Found on each click, so the item answers to whichever ListBox it sits under;
            // GetComponentInParent also checks this object. Middle clicks do nothing.
            ListBox listBox = GetComponentInParent<ListBox>();
            if (listBox == null)
                return;

            if (evData.button == PointerEventData.InputButton.Left)
                listBox.SelectItem(this);
            else if (evData.button == PointerEventData.InputButton.Right)
                listBox.RightClickItem(this);
        }

        public static ListBoxItem Create(GameObject prefab, string text)
        {
            GameObject obj = Instantiate(prefab);
            obj.name = text;

            ListBoxItem item = obj.GetComponent<ListBoxItem>();
            item.m_txtLabel.text = text;
            return item;
        }
    }
}
