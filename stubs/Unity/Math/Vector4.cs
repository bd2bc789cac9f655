// Stand-in for UnityEngine.Vector4 (Unity engine, not available here): a 4D vector, convertible to and from Color.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static implicit operator Vector4(Color color) => new Vector4(color.r, color.g, color.b, color.a);
        public static implicit operator Color(Vector4 vector) => new Color(vector.x, vector.y, vector.z, vector.w);
    }
}
