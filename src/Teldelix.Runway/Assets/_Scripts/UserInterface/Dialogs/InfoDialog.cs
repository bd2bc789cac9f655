/*
 * A one-button message box loaded from Resources. Create sets the message, the button label and an
 * optional callback. Clicking the button destroys the box and then runs the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Dialogs
{
	public class InfoDialog : MonoBehaviour
	{
		[SerializeField] private Text m_txtMessage;
		[SerializeField] private TMPro.TextMeshProUGUI m_txtMessagePro;
		[SerializeField] private Text m_txtButtonName;

		private Action m_OnButtonClickedCB;

		public void OnClick_Button()
		{
			// Destroy is deferred to the end of the frame, so the callback still runs after it.
			Destroy(gameObject);
			m_OnButtonClickedCB?.Invoke();
		}

		public static InfoDialog Create(string message, string buttonName = "OK", Action onButtonClickedCB = null)
		{
			GameObject prefab = Resources.Load<GameObject>("Dialogs/InfoDialog");
			GameObject instantiatedPrefab = Instantiate(prefab);

			InfoDialog dlg = instantiatedPrefab.GetComponent<InfoDialog>();
			dlg.m_txtMessage.text = message;
			dlg.m_txtButtonName.text = buttonName;
			dlg.m_OnButtonClickedCB = onButtonClickedCB;

			return dlg;
		}

		/// <summary>
		/// Loads any prefab path that holds an InfoDialog. Such a prefab may carry a legacy Text
		/// message, a TextMeshPro message or both, so each is filled only if it is present. The
		/// button label must always exist.
		/// </summary>
		public static InfoDialog Create(string prefabPath, string message, string buttonName = "OK", Action onButtonClickedCB = null)
		{
			GameObject prefab = Resources.Load<GameObject>(prefabPath);
			GameObject instantiatedPrefab = Instantiate(prefab);

			InfoDialog dlg = instantiatedPrefab.GetComponent<InfoDialog>();
			if (dlg.m_txtMessage != null)
			{
				dlg.m_txtMessage.text = message;
			}
			if (dlg.m_txtMessagePro != null)
			{
				dlg.m_txtMessagePro.text = message;
			}
			dlg.m_txtButtonName.text = buttonName;
			dlg.m_OnButtonClickedCB = onButtonClickedCB;

			return dlg;
		}
	}
}
