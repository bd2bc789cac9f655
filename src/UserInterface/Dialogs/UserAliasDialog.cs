/*
 * Lists the given aliases by name in array order. Selecting one passes it to the optional callback
 * and destroys the dialog.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UserInterface.Generic;
using Data.Json;


namespace UserInterface.Dialogs
{
	public class UserAliasDialog : MonoBehaviour
	{
		public delegate void OnSelectAliasCallback(UserAlias alias);

		[SerializeField]
		private ListBox m_ListBox;
		[SerializeField]
		private GameObject m_ListItem;

		private OnSelectAliasCallback m_OnSelectAliasCB;


		private void Initialize(UserAlias[] aliases, OnSelectAliasCallback onSelectAliasCB)
		{
			m_OnSelectAliasCB = onSelectAliasCB;

			// Each item carries its alias as userData, which OnSelect_Alias casts back.
			m_ListBox.onSelectedItemCB += OnSelect_Alias;
			foreach(var user in aliases)
			{
				ListBoxItem item = ListBoxItem.Create(m_ListItem, user.name);
				item.userData = user;
				m_ListBox.AddItem(item);
			}
		}

		private void OnSelect_Alias(ListBoxItem item)
		{
			UserAlias user = (UserAlias)item.userData;
			m_OnSelectAliasCB?.Invoke(user);
			// The callback runs first; Destroy takes effect at the end of the frame.
			Destroy(gameObject);
		}


		public static UserAliasDialog Create(UserAlias[] aliases, OnSelectAliasCallback onSelectAliasCB = null)
		{
			GameObject prefab = Resources.Load<GameObject>("Dialogs/UserAliasDialog");
			GameObject obj = Instantiate(prefab);
			UserAliasDialog dialog = obj.GetComponent<UserAliasDialog>();
			dialog.Initialize(aliases, onSelectAliasCB);
			return dialog;
		}
	}
}
