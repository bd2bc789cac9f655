using UnityEngine;

namespace Utility
{
    /// <summary>
    /// Runs coroutines for code that has no MonoBehaviour of its own; made on first use and kept across scenes
    /// </summary>
    public class CoroutineBehaviour : MonoBehaviour
    {
        private static CoroutineBehaviour m_Instance;

        public static CoroutineBehaviour instance
        {
            get
            {
                if (m_Instance == null)
                {
                    GameObject host = new GameObject("CoroutineBehaviour");
                    DontDestroyOnLoad(host);
                    m_Instance = host.AddComponent<CoroutineBehaviour>();
                }
                return m_Instance;
            }
        }
    }
}
