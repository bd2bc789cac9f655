/*
 * A two-button prompt built from a Resources prefab. Create sets the message, the button labels
 * and a callback. Either button destroys the dialog, then reports true for submit or false for
 * cancel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Dialogs
{
	public class ConfirmDialog : MonoBehaviour
	{
		[SerializeField] private Text m_txtMessage;
		[SerializeField] private Text m_txtButtonSubmit;
		[SerializeField] private Text m_txtButtonCancel;

		public delegate void OnConfirmCallback(bool didConfirm);

		private OnConfirmCallback m_OnButtonClickedCB;

		public void OnClick_Submit()
		{
			// Destroy takes effect at the end of the frame, so the callback still runs after this
			// call.
			Destroy(gameObject);
			m_OnButtonClickedCB?.Invoke(true);
		}

		public void OnClick_Cancel()
		{
			Destroy(gameObject);
			m_OnButtonClickedCB?.Invoke(false);
		}

		public static ConfirmDialog Create(string message, string buttonSubmit = "OK", OnConfirmCallback onButtonClickedCB = null)
		{
			// Labels the cancel button "Cancel".
			return Create(message, buttonSubmit, "Cancel", onButtonClickedCB);
		}

		public static ConfirmDialog Create(string message, string buttonSubmit, string buttonCancel, OnConfirmCallback onButtonClickedCB = null)
		{
			GameObject prefab = Resources.Load<GameObject>("Dialogs/ConfirmDialog");
			GameObject instantiatedPrefab = Instantiate(prefab);

			ConfirmDialog dlg = instantiatedPrefab.GetComponent<ConfirmDialog>();
			dlg.m_txtMessage.text = message;
			dlg.m_txtButtonSubmit.text = buttonSubmit;
			dlg.m_txtButtonCancel.text = buttonCancel;
			dlg.m_OnButtonClickedCB = onButtonClickedCB;

			return dlg;
		}
	}
}
