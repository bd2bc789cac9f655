/*
 * Startup scene. With the "-uninstall" argument it clears the asset cache, PlayerPrefs and Unity's
 * cache, then quits. Otherwise it loads the asset cache, initializes crash reporting and sets 60
 * fps. It may show the configured splash prefab, whose animator is held for one second. The Login
 * scene loads when the animation completes, at once if no splash is shown, or on Space in the
 * editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using Data.Config;
using Systems;

namespace Scenes.Splash
{
	public class SplashController : MonoBehaviour
	{
		Animator m_Animator;


		void Awake()
		{
			List<string> args = new List<string>(Environment.GetCommandLineArgs());
			if(args.Contains("-uninstall"))
			{
				AssetCache.ClearCache();
				PlayerPrefs.DeleteAll();
				Caching.ClearCache();

				Application.Quit();
				// Application.Quit does not stop the rest of Awake, so this return skips all other
				// startup work.
				return;
			}
			AssetCache.LoadCache();
			CrashReporter.Initialize();
			Application.targetFrameRate = 60;
			bool displaySplashScreen = BuildConfig.current.splashScreenEnabled;
			// A missing prefab turns the splash off and logs a warning, so startup goes straight
			// to Login.
			if(displaySplashScreen && BuildConfig.current.splashScreenPrefab == null)
			{
				Debug.LogWarning("Splash screen is enabled, but no prefab was found.");
				displaySplashScreen = false;
			}

			if(displaySplashScreen)
			{
				GameObject splash = Instantiate(Data.Config.BuildConfig.current.splashScreenPrefab);
				splash.transform.SetParent(transform);
				splash.transform.SetAsFirstSibling();
				splash.transform.localRotation = Quaternion.identity;
				splash.transform.localScale = Vector3.one;
				RectTransform rect = splash.GetComponent<RectTransform>();
				// Zero offsets make the splash rect match its anchors exactly.
				rect.offsetMin = Vector2.zero;
				rect.offsetMax = Vector2.zero;
				m_Animator = GetComponentInChildren<Animator>();
				if(m_Animator != null)
				{
					// The animator stays disabled so the animation does not play until
					// BeginAnimationDelayed enables it one second later.
					m_Animator.enabled = false;
				}
				StartCoroutine(BeginAnimationDelayed());
			}
			else
			{
				OnAnimationComplete();
			}
		}
		
		IEnumerator BeginAnimationDelayed()
		{
			yield return new WaitForSeconds(1.0f);
			if(m_Animator != null)
			{
				m_Animator.enabled = true;
			}
		}


		void Update()
		{
			if(Application.isEditor)
			{
				if(Input.GetKeyDown(KeyCode.Space))
				{
					OnAnimationComplete();
				}
			}
		}
		

		public void OnAnimationComplete()
		{
			SceneManager.LoadScene("Login");
		}
	}
}
