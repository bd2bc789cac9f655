/*
 * Shows a spinner that turns one full revolution per second. On cancel it destroys itself and
 * calls the optional callback.
 */
using UnityEngine;


namespace UserInterface.Dialogs
{
	public class WaitingDialog : MonoBehaviour
	{
		[SerializeField]
		private RectTransform m_WaitingIndicator;

		private System.Action m_OnCancelCB;


		void Update()
		{
			// Scaling by frame time keeps the speed at 360 degrees per second whatever the frame
			// rate.
			m_WaitingIndicator.Rotate(0, 0, 360.0f * Time.deltaTime);
		}

		public void OnClick_Cancel()
		{
			Destroy(gameObject);

			m_OnCancelCB?.Invoke();
		}




		public static WaitingDialog Create(System.Action onCancelCB)
		{
			GameObject prefab = Resources.Load<GameObject>("Dialogs/WaitingDialog");
			GameObject obj = Instantiate(prefab);
			var dialog = obj.GetComponent<WaitingDialog>();
			dialog.m_OnCancelCB = onCancelCB;

			return dialog;
		}
	}
}
