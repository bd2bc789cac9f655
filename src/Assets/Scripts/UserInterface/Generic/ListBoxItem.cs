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
            if (evData.button != PointerEventData.InputButton.Left)
                return;

            ListBox listBox = GetComponentInParent<ListBox>();
            if (listBox != null)
                listBox.SelectItem(this);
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
