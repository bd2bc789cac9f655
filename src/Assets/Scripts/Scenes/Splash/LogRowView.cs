/*
 * A single console row that stores one log message's data, shows its time and colored text, and
 * sizes its height to fit the wrapped message. Clicks are passed to the callback given to
 * Initialize.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelnoZo.Console
{
	public sealed class LogRowView : MonoBehaviour
	{
		public delegate void OnClickRowCallback(LogRowView row);


		[SerializeField]
		Text m_txtLogTime;

		[SerializeField]
		TextMeshProUGUI m_txtCondition;


		OnClickRowCallback m_onClickRowCallback;

		public System.DateTime LogTime { get; private set; }
		public string Condition { get; private set; }
		public string StackTrace { get; private set; }
		public LogType LogType { get; private set; }


		/// <summary>
		/// The row's width is set to the parent's width before the text is laid out, so the wrapped
		/// height is measured at the row's final width.
		/// </summary>
		public void Initialize(string condition, string stackTrace, LogType type, Transform parent, OnClickRowCallback onClickCB)
		{
			((RectTransform)transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ((RectTransform)parent.transform).rect.width);
			LogTime = System.DateTime.Now;
			Condition = condition;
			StackTrace = stackTrace;
			LogType = type;
			m_onClickRowCallback = onClickCB;


			string color = "<color=white>";
			switch (LogType)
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
			m_txtLogTime.text = "[" + LogTime.ToString("HH:mm:ss") + "]";
			m_txtCondition.text = color + Condition + "</color>";

			gameObject.SetActive(true);
			// Row height is the text height plus 20, with a minimum of 60. For example, text 30
			// tall gives 50, raised to 60; text 80 tall gives 100.
			LayoutRebuilder.ForceRebuildLayoutImmediate(m_txtCondition.rectTransform); //Just to force the size calculation.
			float height = m_txtCondition.rectTransform.rect.height;
			height += 20;
			if(height < 60)
			{
				height = 60;
			}
			((RectTransform)transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

			// The row is parented only after sizing, and its scale is reset to 1 after parenting.
			transform.SetParent(parent);
			transform.localScale = Vector3.one;
		}


		public void OnClick_Row()
		{
			if(m_onClickRowCallback != null)
			{
				m_onClickRowCallback(this);
			}
        }


		public void Release()
		{
			Destroy(gameObject);
		}
	}
}
