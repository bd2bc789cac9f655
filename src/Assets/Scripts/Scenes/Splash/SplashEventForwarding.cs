/*
 * Forwards an animation-complete event to the nearest parent SplashController, which loads Login.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Scenes.Splash
{
	public sealed class SplashEventForwarding : MonoBehaviour
	{
		public void OnAnimationComplete()
		{
			GetComponentInParent<SplashController>().OnAnimationComplete();
		}
	}
}
