/*
 * Lists the supervisor organisations in a list box; picking one passes it to the callback and
 * closes the dialog. It also offers an exit that clears the stored login and leaves.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UserInterface.Generic;
using Data.Json;


namespace UserInterface.Dialogs
{
	public class SupervisorDialog : MonoBehaviour
	{
		public delegate void OnSelectOrgCallback(SupervisorOrg org);

		[SerializeField]
		private ListBox m_ListBox;
		[SerializeField]
		private GameObject m_ListItem;

		private OnSelectOrgCallback m_OnSelectOrgCB;


		private void Initialize(SupervisorOrg[] orgs, OnSelectOrgCallback onSelectOrgCB)
		{
			m_OnSelectOrgCB = onSelectOrgCB;

			m_ListBox.onSelectedItemCB += OnSelect_Org;
			// Items are added from the last org to the first.
			for(int i = orgs.Length - 1; i >= 0; i--)
			{
				ListBoxItem item = ListBoxItem.Create(m_ListItem, orgs[i].name);
				item.userData = orgs[i];
				m_ListBox.AddItem(item);
			}
		}

		private void OnSelect_Org(ListBoxItem item)
		{
			SupervisorOrg org = (SupervisorOrg)item.userData;
			m_OnSelectOrgCB?.Invoke(org);
			Destroy(gameObject);
		}




		public static SupervisorDialog Create(SupervisorOrg[] orgs, OnSelectOrgCallback onSelectOrgCB = null)
		{
			Debug.Log("Creating Org Dialog with " + orgs.Length + " options");
			GameObject prefab = Resources.Load<GameObject>("Dialogs/SupervisorDialog");
			GameObject obj = Instantiate(prefab);
			SupervisorDialog dialog = obj.GetComponent<SupervisorDialog>();
			dialog.Initialize(orgs, onSelectOrgCB);
			return dialog;
		}

		public void ExitApplication()
		{
			// Removes the user name and password stored in PlayerPrefs before leaving.
			PlayerPrefs.DeleteKey("UserName");
			PlayerPrefs.DeleteKey("Password");

			// In the editor or on mobile, the app returns to the Login scene instead of quitting.
			if(Application.isEditor || Application.isMobilePlatform)
			{
				SceneManager.LoadScene("Login");
			}
			else
				Application.Quit();
		}
	}
}
