/*
 * Lets the user edit a status text and color, reporting both to the callback on every text change
 * and again every frame while open, so the caller sees edits live. There is no confirm step:
 * closing only destroys the dialog, and the last reported values stand.
 */
using UnityEngine;
using UnityEngine.UI;


namespace UserInterface.Dialogs
{
	public class StatusPickerDialog : MonoBehaviour
	{
		public delegate void OnStatusChangedCallback(string status, Color statusColor);

		[SerializeField]
		private FlexibleColorPicker m_FlexibleColorPicker;
		[SerializeField]
		private InputField m_InputStatusText;

		private OnStatusChangedCallback m_OnUpdateCB;



		private void Update()
		{
			m_OnUpdateCB?.Invoke(m_InputStatusText.text, m_FlexibleColorPicker.color);
		}

		public void OnChanged_StatusText()
		{
			m_OnUpdateCB?.Invoke(m_InputStatusText.text, m_FlexibleColorPicker.color);
		}

		public void OnClick_Close()
		{
			Destroy(gameObject);
		}




		public static StatusPickerDialog Create(string status, Color statusColor, OnStatusChangedCallback onUpdateCB)
		{
			GameObject asset = Resources.Load<GameObject>("Dialogs/StatusPickerDialog");
			StatusPickerDialog dialog = Instantiate(asset).GetComponent<StatusPickerDialog>();
			dialog.m_InputStatusText.text = status;
			// Both the picker's starting color and its current color begin at the incoming value.
			dialog.m_FlexibleColorPicker.startingColor = statusColor;
			dialog.m_FlexibleColorPicker.color = statusColor;
			dialog.m_OnUpdateCB = onUpdateCB;
			return dialog;
		}
	}
}
