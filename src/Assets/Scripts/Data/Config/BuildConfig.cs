/*
 * Gives access to the per-build settings asset, loading it from Resources on first use.
 */
using UnityEngine;

namespace Data.Config
{
    /// <summary>
    /// Per-build branding, loaded from Resources/BuildConfig
    /// </summary>
    public class BuildConfig : ScriptableObject
    {
        private static BuildConfig m_Current;

        public string configName;
        public string copyrightText;
        public bool splashScreenEnabled;
        public GameObject splashScreenPrefab;
        public GameObject backgroundPrefab;

        public static BuildConfig current
        {
            get
            {
                // A successful load is cached. If the asset is missing, an error is logged, null
                // is returned, and the next access tries again because the cache stays null.
                if (m_Current == null)
                {
                    m_Current = Resources.Load<BuildConfig>("BuildConfig");
                    if (m_Current == null)
                        Debug.LogError("BuildConfig not found in Resources.");
                }
                return m_Current;
            }
        }
    }
}
