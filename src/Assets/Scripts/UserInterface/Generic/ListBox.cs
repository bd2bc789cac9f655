/*
 * Holds ListBoxItem entries under a content transform and remembers the selected one. SelectItem
 * and RightClickItem act only on items in the list and raise the matching event, so calls for
 * other items are ignored. Clear destroys every item's object, while RemoveItem only drops the
 * item from the list and the selection, leaving its object in place.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UserInterface.Generic
{
    public class ListBox : MonoBehaviour
    {
        public delegate void OnSelectedItemCallback(ListBoxItem item);

        [SerializeField] private Transform m_Content;

        private List<ListBoxItem> m_Items = new List<ListBoxItem>();

        public event OnSelectedItemCallback onSelectedItemCB;
        public event OnSelectedItemCallback onRightClickedItemCB;

        public ListBoxItem selectedItem { get; private set; }

        public void AddItem(ListBoxItem item)
        {
            item.transform.SetParent(m_Content);
            item.gameObject.SetActive(true);
            m_Items.Add(item);
        }

        public void RemoveItem(ListBoxItem item)
        {
            m_Items.Remove(item);
            if (selectedItem == item)
                selectedItem = null;
        }

        public void Clear()
        {
            foreach (ListBoxItem item in m_Items)
            {
                Destroy(item.gameObject);
            }
            m_Items.Clear();
            selectedItem = null;
        }

        public void SelectItem(ListBoxItem item)
        {
            if (!m_Items.Contains(item))
                return;

            // Selecting the already selected item raises the event again.
            selectedItem = item;
            onSelectedItemCB?.Invoke(item);
        }

        public void RightClickItem(ListBoxItem item)
        {
            if (m_Items.Contains(item))
                onRightClickedItemCB?.Invoke(item);
        }
    }
}
