/*
 * Spawns a text prompt from a prefab and reports the outcome through one callback: the typed text
 * on submit, null on cancel. Each button destroys the dialog first. Unity defers destruction to
 * the end of the frame, so the input field is still readable when the callback runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;


namespace UserInterface.Dialogs
{
	public class InputDialog : MonoBehaviour
	{
		public delegate void OnUserResponseCallback(string input);

		[SerializeField]
		private Text m_txtMessage;
		[SerializeField]
		private Text m_txtPlaceholder;
		[SerializeField]
		private Text m_txtButtonSubmit;
		[SerializeField]
		private Text m_txtButtonCancel;
		[SerializeField]
		private InputField m_InputText;

		private OnUserResponseCallback m_OnButtonClickedCB;



		public void OnClick_Submit()
		{
			Destroy(gameObject);
			if(m_OnButtonClickedCB != null)
			{
				m_OnButtonClickedCB(m_InputText.text);
			}
		}

		public void OnClick_Cancel()
		{
			Destroy(gameObject);
			if(m_OnButtonClickedCB != null)
			{
				// Null rather than an empty string lets the callback tell a cancel apart from an
				// empty submission.
				m_OnButtonClickedCB(null);
			}
		}




		public static InputDialog Create(string message, string placeholder, string btnSubmit = "Submit", string btnCancel = "Cancel", OnUserResponseCallback onButtonClickedCB = null)
		{
			GameObject prefab = Resources.Load<GameObject>("Dialogs/InputDialog");
			GameObject obj = Instantiate(prefab);
			var dialog = obj.GetComponent<InputDialog>();

			dialog.m_txtMessage.text = message;
			dialog.m_txtPlaceholder.text = placeholder;
			dialog.m_txtButtonSubmit.text = btnSubmit;
			// The cancel label is optional in the prefab; the other labels are required.
			if(dialog.m_txtButtonCancel != null)
			{
				dialog.m_txtButtonCancel.text = btnCancel;
			}
			dialog.m_OnButtonClickedCB = onButtonClickedCB;

			return dialog;
		}
	}
}
