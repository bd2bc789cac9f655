// Stand-in for UnityEngine.Color (Unity engine, not available here): an RGBA colour with components 0..1.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Color, this stub defines no == operator or colour arithmetic; Unity's ==
    /// compares the colours as Vector4 within a small tolerance.
    /// </summary>
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b)
            : this(r, g, b, 1.0f)
        {
        }

        public static Color white => new Color(1.0f, 1.0f, 1.0f, 1.0f);
        public static Color black => new Color(0.0f, 0.0f, 0.0f, 1.0f);
        public static Color red => new Color(1.0f, 0.0f, 0.0f, 1.0f);
        public static Color green => new Color(0.0f, 1.0f, 0.0f, 1.0f);
        public static Color blue => new Color(0.0f, 0.0f, 1.0f, 1.0f);
        public static Color clear => new Color(0.0f, 0.0f, 0.0f, 0.0f);

        public bool Equals(Color other) => r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);
        public override bool Equals(object other) => other is Color color && Equals(color);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }
}
