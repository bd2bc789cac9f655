/*
 * Runs the main menu. It lays out the tab buttons in two groups according to the user's
 * permissions, keeps at most one tab open while dimming the other buttons, and shifts chosen
 * buttons to make room. m_Tabs, m_TabButtons and m_TabMoves share one tab index from 0 to 9, while
 * m_TabButtonPositions is indexed by layout slot. Closing the window is routed through
 * Application.wantsToQuit, so a logged-in user is logged out first. Supervisors get a "Choose Org"
 * button that instead reloads the login scene, where LoginController logs them in again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

using System;
using System.Collections.Generic;
using UserInterface.Tab;
using UserInterface;
using UserInterface.Dialogs;

using Data.User;
using Data.Json;

namespace Scenes
{
    public class MainMenuController : MonoBehaviour
    {
        [SerializeField] private TabController[] m_Tabs;
        [SerializeField] private Button[] m_TabButtons;
        [SerializeField] private Vector2[] m_TabButtonPositions;
        [SerializeField] private Button m_btnQuit;


        /// <summary>
        /// Opened and hidden offsets handed to each tab in InitializeTabPositions; tabs in the
        /// first group use the Left pair and the others use the Right pair.
        /// </summary>
        [SerializeField] private Vector2 m_TabLeftPositionOpened = new Vector2(1986, 0.0f);
        [SerializeField] private Vector2 m_TabLeftPositionHidden = new Vector2(-64.0f, 0);

        [SerializeField] private Vector2 m_TabRightPositionOpened = new Vector2(-1986, 0.0f);
        [SerializeField] private Vector2 m_TabRightPositionHidden = new Vector2(64, 0);

        

        Color m_foggedColor = new Color(0.5f, 0.5f, 0.5f, 0.6f);
        /// <summary>
        /// Alpha applied to every other tab button while a tab is open; it replaces the alpha
        /// rather than multiplying it, so repeated opens do not darken the buttons further.
        /// </summary>
        float m_foggedColorAlpha = 0.5f;

        /// <summary>
        /// For each tab index, the buttons to shift down and up by m_tabMoveOffset when that tab
        /// opens; closing applies the opposite shift.
        /// </summary>
        [Serializable]
        struct TabMovement
        {
            public List<Button> moveUps;
            public List<Button> moveDowns;
        }
        [SerializeField] private TabMovement[] m_TabMoves;

        private const bool m_ChangeSidesEnabled = false;

        /// <summary>
        /// Half the height of the first tab button, e.g. 64 for a 128-unit button; requires
        /// m_TabButtons[0] to be assigned.
        /// </summary>
        float m_tabMoveOffset;

        /// <summary>
        /// Index of the tab opened last.
        /// </summary>
        int m_CurrentOpenedTab;

        /// <summary>
        /// Layout depends on the permissions of the user set up during login, so this scene expects
        /// that user to be initialized already.
        /// </summary>
        private void Awake()
        {
            // Removed again in OnDestroy so a reloaded scene does not leave a handler on a
            // destroyed controller.
            Application.wantsToQuit += OnApplicationWantsToQuit;

            InitializeTabPositions();

            AppConstants.LogVerbose("Main menu loaded.");

            m_tabMoveOffset = m_TabButtons[0].GetComponent<RectTransform>().rect.height / 2.0f;
            if (UserProfile.currentUser.isSupervisor)
				m_btnQuit.GetComponentInChildren<Text>().text = "Choose Org";

			
                

        }

        /// <summary>
        /// position counts only the buttons the user can access and picks a slot in
        /// m_TabButtonPositions. Slots 0 to 4 form the first group. From tab index 5 on, numbering
        /// resumes at slot 5, so with access to tabs 0, 2 and 5 only they take slots 0, 1 and 5.
        /// Because at most five tabs come before index 5, tabs 0 to 4 always land in the first
        /// group. Buttons without access are neither positioned nor initialized.
        /// </summary>
        void InitializeTabPositions()
        {
            // tracks all tab positions, no matter what
            int position = 0;
            for (int i = 0; i < m_TabButtons.Length; i++)
            {
                // moves tabs which can only exist on the right, to the top of the right column
                if (i == 5 && position < 5)
                {
                    position = 5;
                }

                // A button without access keeps its scene position and uses no slot.
                if (m_TabButtons[i] != null && HasTabAccessByIndex(i))
                {
                    RectTransform tabTransform = m_TabButtons[i].GetComponent<RectTransform>();

                    if (position < 5)
                    {
                        // Change to the Right Anchor
                        tabTransform.anchorMin = new Vector2(1.0f, 0.5f);
                        tabTransform.anchorMax = new Vector2(1.0f, 0.5f);
                        tabTransform.localRotation = Quaternion.Euler(0.0f, 0.0f, 180);

                        // Initialize the Pivot on the right side of the tab
                        Vector2 pivot = new Vector2(0.0f, 0.5f);
                        Vector2 position1 = new Vector2(0.0f, 0.5f);
                        Vector2 position2 = new Vector2(1.0f, 0.5f);

                        m_Tabs[i].InitializePosition(m_TabLeftPositionOpened, m_TabLeftPositionHidden, pivot, position1, position2);
                    }
                    else
                    {
                        // Change to the Left Anchor
                        tabTransform.anchorMin = new Vector2(0.0f, 0.5f);
                        tabTransform.anchorMax = new Vector2(0.0f, 0.5f);
                        tabTransform.localRotation = Quaternion.identity;

                        // Initialize the Pivot on the left side of the tab
                        Vector2 pivot = new Vector2(1.0f, 0.5f);
                        Vector2 position1 = new Vector2(1.0f, 0.5f);
                        Vector2 position2 = new Vector2(0.0f, 0.5f);

                        m_Tabs[i].InitializePosition(m_TabRightPositionOpened, m_TabRightPositionHidden, pivot, position1, position2);
                    }

                    tabTransform.anchoredPosition = m_TabButtonPositions[position];
                    // Advanced only for placed buttons, so the remaining accessible tabs close up
                    // the gaps.
                    position++;
                }
            }
        }

        /// <summary>
        /// Index 7 is gated by the Admin user permission rather than a tab permission. Any index
        /// outside 0 to 9 throws, so more than ten tab buttons makes InitializeTabPositions throw.
        /// </summary>
        private bool HasTabAccessByIndex(int tabIndex)
        {
            switch (tabIndex)
            {
                case 0: return UserProfile.currentUser.HasTabAccess(TabPermission.Facilities);
                case 1: return UserProfile.currentUser.HasTabAccess(TabPermission.Fleet);
                case 2: return UserProfile.currentUser.HasTabAccess(TabPermission.Aircraft);
                case 3: return UserProfile.currentUser.HasTabAccess(TabPermission.Obstacles);
                case 4: return UserProfile.currentUser.HasTabAccess(TabPermission.Utilities);
                case 5: return UserProfile.currentUser.HasTabAccess(TabPermission.Reports);
                case 6: return UserProfile.currentUser.HasTabAccess(TabPermission.Options);
                case 7: return UserProfile.currentUser.HasPermission(UserPermission.Admin);
                case 8: return UserProfile.currentUser.HasTabAccess(TabPermission.Reserved2);
                case 9: return UserProfile.currentUser.HasTabAccess(TabPermission.Help);
                default: throw new IndexOutOfRangeException("Invalid index for parameter 'tabIndex': " + tabIndex);
            }
        }

	    /// <summary>
	    /// Only the left Control key together with Q triggers the same path as the quit button.
	    /// </summary>
	    void Update()
        {
            if(Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Q))
            {
                OnClick_Quit();
            }
        }

        /// <summary>
        /// Returning false cancels the close while a logout is requested. OnLogOutComplete then
        /// calls Application.Quit again, which re-enters this handler and closes only if isLoggedIn
        /// is false by then.
        /// </summary>
        public bool OnApplicationWantsToQuit()
        {
            // If we haven't logged out, display the logout screen instead of closing
            if (UserProfile.currentUser.isLoggedIn)
            {
                UserProfile.currentUser.RequestLogOut(OnLogOutComplete);
                return false;
            }
            else
                return true;
        }


        /// <summary>
        /// Application.Quit has no effect in the editor and on mobile, so those platforms go back
        /// to the login scene instead.
        /// </summary>
        private void OnLogOutComplete()
        {
            Debug.Log("Logged Out");
            // Perform final shutdown
            if(Application.isEditor || Application.isMobilePlatform)
            {
                SceneManager.LoadScene("Login");
            }
            else
            {
                Application.Quit();
            }
        }


        private void OnDestroy()
        {
            Application.wantsToQuit -= OnApplicationWantsToQuit;
        }

        /// <summary>
        /// The first pass finds the clicked tab's index, which stays 0 if the tab is not in m_Tabs.
        /// In the same pass it shows the other tabs when the clicked one is being closed, and
        /// closes any other open tab, undoing its button shifts. The clicked tab is then toggled,
        /// and finally the button colours are updated.
        /// </summary>
        public void OnClick_Tab(TabController tab)
        {
            bool opened = false;

            int tabIndex = 0;

            for (int i = 0; i < m_Tabs.Length; i++)
            {
                if (m_Tabs[i] != null)
                {
                    if (m_Tabs[i] == tab)
                    {
                        tabIndex = i;
                        continue;
                    }
                    if (tab.isOpen)
                    {
                        m_Tabs[i].Show();
                    }
                    if (m_Tabs[i].isOpen && m_Tabs[i] != tab)
                    {
                        m_Tabs[i].Close();

                        // Also, alter the position for tabs which are set to move
                        MoveTabsOnClose(i);
                    }
                }
            }

            if (tab.isOpen)
            {
                tab.Close();
                MoveTabsOnClose(tabIndex);
            }
            else
            {
                tab.Open();
                MoveTabsOnOpen(tabIndex);
                opened = true;

                m_CurrentOpenedTab = tabIndex;
            }

            for (int i = 0; i < m_Tabs.Length; i++)
            {
                if (m_Tabs[i] == null || m_TabButtons[i] == null)
                    continue;

                // When a tab opens, only its own button keeps its colour and the others get the
                // fogged alpha. When it closes, every button gets its colour back.
                if (opened)
                {
                    if (m_Tabs[i] != tab)
                    {
                        Vector4 newColor = m_TabButtons[i].GetComponent<Image>().color;
                        newColor.w = m_foggedColorAlpha;
                        m_TabButtons[i].GetComponent<Image>().color = newColor;
                    }
                    else
                    {
                        m_TabButtons[i].GetComponent<Image>().color = m_Tabs[i].m_tabButtonColor;
                    }
                }
                else
                {
                    m_TabButtons[i].GetComponent<Image>().color = m_Tabs[i].m_tabButtonColor;
                }
            }
        }

        /// <summary>
        /// Moves are relative to current positions, so the layout returns to its start only when
        /// every open is paired with a MoveTabsOnClose for the same index, as OnClick_Tab does.
        /// </summary>
        void MoveTabsOnOpen(int tabIndex)
        {

            for (int i = 0; i < m_TabMoves[tabIndex].moveDowns.Count; i++)
            {
                
                Vector2 newPos = m_TabMoves[tabIndex].moveDowns[i].GetComponent<RectTransform>().anchoredPosition;
                Vector2 newVector = new Vector2(newPos.x, newPos.y - m_tabMoveOffset);

                m_TabMoves[tabIndex].moveDowns[i].GetComponent<RectTransform>().anchoredPosition = newVector;
            }

            for (int i = 0; i < m_TabMoves[tabIndex].moveUps.Count; i++)
            {
               
                Vector2 newPos = m_TabMoves[tabIndex].moveUps[i].GetComponent<RectTransform>().anchoredPosition;
                Vector2 newVector = new Vector2(newPos.x, newPos.y + m_tabMoveOffset);

                m_TabMoves[tabIndex].moveUps[i].GetComponent<RectTransform>().anchoredPosition = newVector;
            }
        }

        /// <summary>
        /// Exact reverse of MoveTabsOnOpen for the same index.
        /// </summary>
        void MoveTabsOnClose(int tabIndex)
        {
            for (int i = 0; i < m_TabMoves[tabIndex].moveDowns.Count; i++)
            {

                Vector2 newPos = m_TabMoves[tabIndex].moveDowns[i].GetComponent<RectTransform>().anchoredPosition;
                Vector2 newVector = new Vector2(newPos.x, newPos.y + m_tabMoveOffset);

                m_TabMoves[tabIndex].moveDowns[i].GetComponent<RectTransform>().anchoredPosition = newVector;
            }

            for (int i = 0; i < m_TabMoves[tabIndex].moveUps.Count; i++)
            {

                Vector2 newPos = m_TabMoves[tabIndex].moveUps[i].GetComponent<RectTransform>().anchoredPosition;
                Vector2 newVector = new Vector2(newPos.x, newPos.y - m_tabMoveOffset);

                m_TabMoves[tabIndex].moveUps[i].GetComponent<RectTransform>().anchoredPosition = newVector;
            }
        }

        /// <summary>
        /// A supervisor is not logged out. The flag tells LoginController.Awake to log them in
        /// again, after which they choose an organization. Other users lose their saved
        /// credentials, so the next launch shows the form, and then take the same logout path as
        /// closing the window.
        /// </summary>
        public void OnClick_Quit()
        {
            if (!m_btnQuit.interactable)
                return;


            if (UserProfile.currentUser.isSupervisor)
            {
                UserProfile.currentUser.supervisorHasQuit = true;
                UnityEngine.SceneManagement.SceneManager.LoadScene("Login");
                return;
            }
                

            UserProfile.DeleteSavedLoginCredentials();
            OnApplicationWantsToQuit();

           
            // Disabled so that further clicks or Ctrl+Q presses are ignored while the logout runs.
            m_btnQuit.interactable = false;
        }
    }
}
