// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic, Text, Image and UnityEngine.FontStyle, TextAnchor (Unity UI, not available here): state only, no rendering.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Enums keep only some members; Unity's FontStyle also has Bold and Italic, and TextAnchor
    /// also has upper and lower anchors.
    /// </summary>
    public enum FontStyle
    {
        Normal = 0,
        BoldAndItalic = 3
    }

    public enum TextAnchor
    {
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [field: SerializeField] public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        [field: SerializeField] public int fontSize { get; set; } = 14;
        [field: SerializeField] public FontStyle fontStyle { get; set; } = FontStyle.Normal;
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private float m_FillAmount = 1.0f;

        [field: SerializeField] public Sprite sprite { get; set; }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }
}
