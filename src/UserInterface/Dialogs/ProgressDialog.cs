/*
 * Shows a progress bar with a percentage. The value is either set directly or polled every frame
 * from a bound image downloader or web request, and the dialog stays open until Close is called.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Networking;


namespace UserInterface.Dialogs
{
	public class ProgressDialog : MonoBehaviour
	{
		[SerializeField]
		private Image m_ProgressBar;
		[SerializeField]
		private Text m_txtProgress;
		[SerializeField]
		private Text m_txtBody;

		private Systems.Networking.ImageDownloader m_ImageDownloader;
		private UnityWebRequest m_WebRequest;

		public float progress
		{
			get
			{
				return m_ProgressBar.fillAmount;
			}
			set
			{
				m_ProgressBar.fillAmount = value;
				// Progress runs from 0 to 1 and is shown rounded to whole percent, e.g. 0.456
				// fills 45.6% of the bar and reads "46%".
				m_txtProgress.text = (value * 100.0f).ToString("N0") + "%";
			}
		}


		public void SetProgress(Systems.Networking.ImageDownloader downloader)
		{
			m_ImageDownloader = downloader;
			progress = downloader.progress;
		}

		public void SetProgress(UnityWebRequest request)
		{
			m_WebRequest = request;
			progress = m_WebRequest.downloadProgress;
		}

		void Update()
		{
			if(m_ImageDownloader != null)
			{
				progress = m_ImageDownloader.progress;
			}
			// If both sources are bound, the web request is written last and is what the frame
			// shows.
			if(m_WebRequest != null)
			{
				progress = m_WebRequest.downloadProgress;
			}
		}




		public void Close()
		{
			Destroy(gameObject);
		}




		public static ProgressDialog Create(string body)
		{
			GameObject prefab = Resources.Load<GameObject>("Dialogs/ProgressDialog");
			GameObject obj = Instantiate(prefab);
			var dialog = obj.GetComponent<ProgressDialog>();

			dialog.m_txtBody.text = body;

			return dialog;
		}
	}
}
