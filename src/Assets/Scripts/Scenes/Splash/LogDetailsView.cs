/*
 * Shows the full details of a clicked log row: the time, the message colored by log type, a blank
 * line, and the stack trace.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace MelnoZo.Console
{
	public sealed class LogDetailsView : MonoBehaviour
	{
		[SerializeField]
		TextMeshProUGUI m_txtDetails;


		public void Show(LogRowView rowView)
		{
			string color = "<color=white>";
			// Warnings are yellow, plain logs stay white, and every other type, such as Error,
			// Assert or Exception, is red.
			switch(rowView.LogType)
			{
				case LogType.Warning:
					color = "<color=yellow>";
					break;
				case LogType.Log:
					break;
				default:
					color = "<color=red>";
					break;
			}

			StringBuilder sb = new StringBuilder();
			sb.AppendLine("[" + rowView.LogTime.ToString("HH:mm:ss") + "]");
			sb.AppendLine(color + rowView.Condition + "</color>");
			sb.AppendLine();
			sb.AppendLine(rowView.StackTrace);

			m_txtDetails.text = sb.ToString();
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
		

		public void OnClick_Close()
		{
			Hide();
        }
	}
}
