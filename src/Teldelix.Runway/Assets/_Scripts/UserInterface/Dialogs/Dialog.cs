using UnityEngine;
using UserInterface.Facility.Timeline;

namespace UserInterface.Dialogs
{
	/// <summary>
	/// Base class for all dialog boxes.
	/// </summary>
	public class Dialog : MonoBehaviour
	{
		public delegate void OnCloseDialogCallback(Dialog dialog);

		public event OnCloseDialogCallback onCloseDialogCB;

		/// <summary>
		/// Listeners are told before destruction. Then any object named "Timeline" has its date
		/// refreshed; without one, closing still works.
		/// </summary>
		public virtual void Close()
		{
			//in cause that a dialog is closed by a button,
			if (null != onCloseDialogCB)
			{
				onCloseDialogCB(this);
			}

			//.Find is a few lines but only executes when closing a dialog box
			GameObject o = GameObject.Find("Timeline");
			if (o != null) { //if there's no timeline, don't break
				o.GetComponent<TimelineController> ().RefreshDate ();
			}

			Destroy(gameObject);
		}
	}
}
