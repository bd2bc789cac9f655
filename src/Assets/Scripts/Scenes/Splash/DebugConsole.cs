/*
 * An in-game log console that survives scene loads. Awake captures the main-thread synchronization
 * context and subscribes to Unity's threaded log event. Each message is posted back to the main
 * thread and becomes a LogRowView, capped at 100 rows, and the view scrolls to the bottom one
 * frame later. The panel is toggled by Ctrl+Shift+backquote or a three-finger gesture.
 * SubmitCommand handles typed commands, and OnDestroy removes the log subscription.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace MelnoZo.Console
{
	public sealed class DebugConsole : MonoBehaviour
	{
		const int MaxLogRowCount = 100;


		[SerializeField]
		GameObject m_ConsoleUI;

		[SerializeField]
		ScrollRect m_LogScrollRect;

		[SerializeField]
		Transform m_LogContainer;

		[SerializeField]
		GameObject m_LogRowPrefab;

		[SerializeField]
		LogDetailsView m_LogDetailsView;

		[SerializeField]
		InputField m_InputCommands;


		SynchronizationContext m_SyncContext;

		string[] m_HelpCommands = new string[] {
			"List of commands:",
            "VerboseLogging - Enables additional logging.",
            "VerboseWebLogs - Enables printing json request/response data. (Development only)"
		};

		List<LogRowView> m_Logs = new List<LogRowView>();


		/// <summary>
		/// Awake runs on the main thread, so the captured context lets threaded log callbacks
		/// marshal their work back onto it. The two startup messages go through the same handler
		/// and become the first rows.
		/// </summary>
		void Awake()
		{
			m_SyncContext = SynchronizationContext.Current;
			Application.logMessageReceivedThreaded += OnLogMessageReceivedThreaded;
			DontDestroyOnLoad(gameObject);

			Debug.Log("Console initialized.");
			Debug.Log("Type 'help' for a list of commands.");
		}
		
		void Update()
		{
			// The keyboard shortcut is checked first; the gesture is tested only on frames without
			// it.
			if(Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.BackQuote))
			{
				ToggleVisibility();
			}
			else
			{
				//Debug Console Gesture - 3 Fingers Pressed Near The Bottom Of The Screen
				if(DidToggleGesture())
				{
					ToggleVisibility();
				}
			}
        }


		/// <summary>
		/// True only on the frame when exactly three touches are down, none is ending, all are
		/// within 200 pixels of the bottom edge (screen y starts at the bottom), and the third
		/// touch has just begun.
		/// </summary>
		bool DidToggleGesture()
		{
			if(Input.touchCount == 3)
			{
				//Check if touches are within the bottom 200 pixels
				for(int iTouch = 0; iTouch < Input.touchCount; iTouch++)
				{
					Touch touch = Input.GetTouch(iTouch);
					if(touch.phase == TouchPhase.Ended)
					{
						return false;
					}
					if(touch.position.y > 200)
					{
						return false;
					}
				}

				return Input.GetTouch(2).phase == TouchPhase.Began;
			}
			return false;
		}


		/// <summary>
		/// Showing the panel focuses the input field on non-mobile platforms and scrolls to the
		/// newest row. Hiding it also closes the details view.
		/// </summary>
		public void ToggleVisibility()
		{
			m_ConsoleUI.SetActive(!m_ConsoleUI.activeSelf);
			if(m_ConsoleUI.activeSelf)
			{
				if(!Application.isMobilePlatform)
				{
					m_InputCommands.ActivateInputField();
				}
				Refresh();
			}
			else
			{
				m_LogDetailsView.Hide();
			}
		}


		void OnLogMessageReceivedThreaded(string condition, string stackTrace, LogType type)
		{
			//Because we are on a different thread, use the syncronization context
			m_SyncContext.Post((state) =>
			{
				OnLogMessageReceivedSynchronized(condition, stackTrace, type);
			}, null);
		}

		/// <summary>
		/// Unity's overloaded equality makes this true once the component is destroyed, and a
		/// posted callback can still run after that.
		/// </summary>
		void OnLogMessageReceivedSynchronized(string condition, string stackTrace, LogType type)
		{
			if(this == null)
			{
				return;
			}

			GameObject rowObject = Instantiate(m_LogRowPrefab);
			LogRowView row = rowObject.GetComponent<LogRowView>();
			row.Initialize(condition, stackTrace, type, m_LogContainer, OnClick_Row);
			m_Logs.Add(row);

			// Trims from the front so at most 100 rows remain, the oldest first; Release destroys
			// the row's GameObject.
			while(m_Logs.Count > MaxLogRowCount)
			{
				m_Logs[0].Release();
				m_Logs.RemoveAt(0);
			}

			Refresh();
		}
		

		void Refresh()
		{
			StartCoroutine(WaitForRefresh());
		}
		/// <summary>
		/// Waits one frame so the layout includes the new row before the view scrolls to the
		/// bottom, which a position of 0 means.
		/// </summary>
		IEnumerator WaitForRefresh()
		{
			yield return null; //Wait 1 Frame
			m_LogScrollRect.verticalNormalizedPosition = 0;
		}
		

		void OnClick_Row(LogRowView row)
		{
			m_LogDetailsView.Show(row);
        }


		/// <summary>
		/// Only the first space-separated word is matched, case-insensitively. Empty or unknown
		/// input does nothing except clear and refocus the field.
		/// </summary>
		public void SubmitCommand(string input)
		{
			string[] args = input.Split(' ');
			if(args.Length == 0)
			{
				return;
			}
			else
			{
				string command = args[0].ToLowerInvariant();
				switch (command)
				{
					case "help":
						Debug.Log(string.Join("\n", m_HelpCommands));
						break;

					case "verboselogging":
						AppConstants.ToggleVerboseLogging();
						break;

					case "verboseweblogs":
						AppConstants.ToggleVerboseWebRequestLogging();
						break;
				}
			}

			m_InputCommands.text = "";
			if(!Application.isMobilePlatform)
			{
				m_InputCommands.ActivateInputField();
			}
        }


		void OnDestroy()
		{
			Application.logMessageReceivedThreaded -= OnLogMessageReceivedThreaded;
        }
	}
}
