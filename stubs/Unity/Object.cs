// Stand-in for UnityEngine.Object (Unity engine, not available here): names, Unity's == null for destroyed objects, Instantiate, Destroy, DontDestroyOnLoad.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Emulates Unity's lifetime checks without a native object: ==, != and Equals treat an object
    /// as null once its m_IsDestroyed flag is set. GetHashCode uses the reference hash rather than
    /// Unity's instance ID.
    /// </summary>
    public class Object
    {
        internal bool m_IsDestroyed;
        private string m_Name = "";

        public string name
        {
            get => GetName();
            set => SetName(value ?? "");
        }

        internal virtual string GetName() => m_Name;

        internal virtual void SetName(string value) => m_Name = value;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            return (T)SerializedData.Instantiate(original, parent);
        }

        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null))
            {
                Engine.DestroyLater(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (gameObject != null)
            {
                gameObject.transform.root.gameObject.m_IsKept = true;
            }
        }

        private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.m_IsDestroyed;

        public static bool operator ==(Object left, Object right)
        {
            return IsNull(left) || IsNull(right) ? IsNull(left) && IsNull(right) : ReferenceEquals(left, right);
        }

        public static bool operator !=(Object left, Object right) => !(left == right);

        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && m_IsDestroyed;

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public override string ToString() => name + " (" + GetType().FullName + ")";
    }
}
