/*
 * Moves keyboard focus through a fixed list of Selectables when Tab is pressed, and backwards when
 * Left Shift is held. It starts from whichever list entry the EventSystem has selected. It wraps
 * around both ends and skips entries that are inactive or not interactable.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UserInterface
{
    public class TabNavigation: MonoBehaviour
    {
        [SerializeField]
        private Selectable[] m_NavList;

        private void Awake()
        {
            if (m_NavList.Length == 0)
                throw new Exception("TabNavigation list is empty!");
        }

        private void Update()
        {
            if (!Input.GetKeyDown(KeyCode.Tab))
                return;

            if (m_NavList.Length == 0)
                return;

            // This is -1 when the selection is not in the list. A forward step then lands on index
            // 0; a backward step wraps to the last index.
            int idx = GetSelectedIndex();

            // The loop makes at most Length steps, so it stops even if no entry can be selected.
            // For example, with 3 entries, index 2 selected and entry 0 disabled, it steps forward
            // to 0 (skipped) and then to 1.
            for (int i=0; i < m_NavList.Length; ++i)
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    --idx;
                }
                else
                {
                    ++idx;
                }

                if (idx < 0)
                {
                    idx = m_NavList.Length - 1;
                }
                else
                if (idx >= m_NavList.Length)
                {
                    idx = 0;
                }

                if (m_NavList[idx].gameObject.activeInHierarchy &&
                    m_NavList[idx].interactable == true)
                {
                    m_NavList[idx].Select();
                    break;
                }
            }
        }

        private int GetSelectedIndex()
        {
            for (int i=0; i < m_NavList.Length; ++i)
            {
                if (m_NavList[i].gameObject == EventSystem.current.currentSelectedGameObject)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
