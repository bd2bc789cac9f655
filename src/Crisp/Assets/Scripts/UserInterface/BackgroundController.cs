using System;
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface
{
    public class BackgroundController: MonoBehaviour
    {
        [SerializeField]
        private Text m_txtVersion;

        [SerializeField]
        private Text m_txtCopyright;

        public static bool visible
        {
            get
            {
                return m_Instance.gameObject.activeSelf;
            }

            set
            {
                m_Instance.gameObject.SetActive(value);
            }
        }

        private static BackgroundController m_Instance;

        private void Awake()
        {
            // A second copy throws, so the first instance stays the one that visible controls.
            if (m_Instance != null)
                throw new Exception("There is more than one BackgroundController on the scene!");

            DontDestroyOnLoad(this.gameObject);

            m_Instance = this;

            GameObject bgo = Instantiate(Data.Config.BuildConfig.current.backgroundPrefab);
            bgo.transform.SetParent(this.transform);
            // Moves the background to the first child slot, so the other children draw on top of
            // it.
            bgo.transform.SetAsFirstSibling();
            bgo.transform.localRotation = Quaternion.identity;
            bgo.transform.localScale = Vector3.one;

            RectTransform bgo_rt = bgo.GetComponent<RectTransform>();
            // Zero offsets make the background's rect match its anchors exactly, with no inset or
            // overhang.
            bgo_rt.offsetMin = Vector2.zero;
            bgo_rt.offsetMax = Vector2.zero;

            m_txtVersion.text = Application.version + " " + Data.Config.BuildConfig.current.configName;
            m_txtCopyright.text = Data.Config.BuildConfig.current.copyrightText;

            // Deactivates this whole object, texts included, until visible is set to true.
            visible = false;
        }

        private void OnDestroy()
        {
            m_Instance = null;
        }
    }
}
