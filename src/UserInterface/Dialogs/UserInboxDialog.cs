/*
 * Shows the user's messages in a list. Selecting one opens its body in an info dialog, and closing
 * that dialog marks the message read on the server and removes it from the list. The main button
 * destroys the inbox and then calls the optional callback.
 */
using UnityEngine;
using Data.Json;
using Data.User;


namespace UserInterface.Dialogs
{
	public class UserInboxDialog : MonoBehaviour
	{
		[SerializeField]
		private UserInterface.Generic.ListBox m_MessagesListBox;
		[SerializeField]
		private GameObject m_MessageListItem;

		private System.Action m_OnButtonClickedCB;


		private void Initialize(UserMessage[] messages, System.Action onButtonClickedCB)
		{
			m_OnButtonClickedCB = onButtonClickedCB;

			m_MessagesListBox.onSelectedItemCB += OnSelect_Message;
			foreach(var message in messages)
			{
				// Messages without a subject are listed by their body text.
				var textToDisplay = message.subject;
				if(string.IsNullOrEmpty(textToDisplay))
				{
					textToDisplay = message.body;
				}
				var listBoxItem = Generic.ListBoxItem.Create(m_MessageListItem, textToDisplay);
				listBoxItem.userData = message;
				m_MessagesListBox.AddItem(listBoxItem);
			}
		}

		private void OnSelect_Message(Generic.ListBoxItem item)
		{
			UserMessage message = (UserMessage)item.userData;
			InfoDialog.Create("Dialogs/UserInboxMessageDialog", message.body, message.buttonText, () =>
			{
				OnClosed_Message(message);
			});
		}

		private void OnClosed_Message(UserMessage message)
		{
			// Read before sending, the selection decides whether the list entry is removed.
			Generic.ListBoxItem item = m_MessagesListBox.selectedItem;

			//send the request to save that we've read this message so we don't see it again in the future
			ReadUserMessageRequest req = new ReadUserMessageRequest(message.id);
			TeldelixWebRequest<JsonResponse> webReq = new TeldelixWebRequest<JsonResponse>(
				WebConfig.webHostAPI + "setMessageRead.php", req);
			// Sent without waiting on a reply, showing no waiting indicator and offering no retry.
			webReq.showWaitingIndicator = false;
			webReq.canUserRetry = false;
			webReq.SendWebRequestNoWait();
			
			// The entry is removed only if the selection still holds this message; otherwise the
			// list is left as is, though the read request was already sent.
			if(item != null && item.userData == message)
			{
				//remove this message from the inbox
				m_MessagesListBox.RemoveItem(item);
				Destroy(item.gameObject);
			}
		}

		public void OnClick_Button()
		{
			Destroy(gameObject);
			m_OnButtonClickedCB?.Invoke();
		}




		public static UserInboxDialog Create(UserMessage[] messages, System.Action onButtonClickedCB = null)
		{
			GameObject prefab = Resources.Load<GameObject>("Dialogs/UserInboxDialog");
			GameObject obj = Instantiate(prefab);
			var dialog = obj.GetComponent<UserInboxDialog>();
			dialog.Initialize(messages, onButtonClickedCB);
			return dialog;
		}
	}
}
