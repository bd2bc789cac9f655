// Stand-in for UnityEngine.Transform and RectTransform (Unity engine, not available here): hierarchy and parent-chain position, rotation, scale; no layout.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the hierarchy as plain parent and child lists and derives world position, rotation and
    /// scale by walking the parent chain on each read. lossyScale multiplies scales axis by axis,
    /// so under a rotated, unevenly scaled parent it can differ from Unity's value.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Transform parent => m_Parent;
        public Transform root => m_Parent == null ? this : m_Parent.root;
        public int childCount => m_Children.Count;
        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? localRotation : m_Parent.rotation * localRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 lossyScale => m_Parent == null ? localScale : Multiply(m_Parent.lossyScale, localScale);

        public Transform GetChild(int index) => m_Children[index];

        /// <summary>
        /// The enumerator runs over a copy of the child list, so reparenting children inside a
        /// foreach still visits every one of them. Unity's enumerator walks the live child list by
        /// index.
        /// </summary>
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 result = localPosition + localRotation * Multiply(localScale, point);
            return m_Parent == null ? result : m_Parent.TransformPoint(result);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(localRotation) * (local - localPosition), localScale);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            for (Transform ancestor = parent; ancestor != null; ancestor = ancestor.m_Parent)
            {
                if (ancestor == this)
                {
                    Debug.LogError("Cannot make " + name + " a child of itself.");
                    return;
                }
            }
            if (parent == m_Parent)
            {
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            Engine.RemoveRoot(m_GameObject);
            m_Parent = parent;
            if (parent != null)
            {
                parent.m_Children.Add(this);
            }
            else if (!m_GameObject.m_IsPrefab)
            {
                Engine.AddRoot(m_GameObject);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScale = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
            }
            Engine.Refresh(m_GameObject);
        }

        public void SetAsFirstSibling()
        {
            // A root Transform keeps its place here. Unity's SetAsFirstSibling also moves a root
            // object to the top of its scene.
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
                m_Parent.m_Children.Insert(0, this);
            }
        }

        internal virtual void CopyFrom(Transform source)
        {
            localPosition = source.localPosition;
            localRotation = source.localRotation;
            localScale = source.localScale;
        }

        private static Vector3 Multiply(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        private static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Read and written straight from localPosition, which matches Unity only when the anchor
        /// reference point falls on the parent's pivot, for example centred anchors under a centred
        /// parent. Unity measures anchoredPosition from the anchors.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Rect rect
        {
            get
            {
                Vector2 size = GetSize();
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += new Vector2(offset.x * (1 - pivot.x), offset.y * (1 - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1 - pivot.x), sizeDelta.y * (1 - pivot.y));
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += new Vector2(offset.x * pivot.x, offset.y * pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = GetParentSize();
            sizeDelta = axis == Axis.Horizontal
                ? new Vector2(size - parentSize.x * (anchorMax.x - anchorMin.x), sizeDelta.y)
                : new Vector2(sizeDelta.x, size - parentSize.y * (anchorMax.y - anchorMin.y));
        }

        private Vector2 GetSize()
        {
            Vector2 stretch = anchorMax - anchorMin;
            if (stretch.x == 0 && stretch.y == 0)
            {
                return sizeDelta;
            }
            Vector2 parentSize = GetParentSize();
            return new Vector2(parentSize.x * stretch.x + sizeDelta.x, parentSize.y * stretch.y + sizeDelta.y);
        }

        private Vector2 GetParentSize()
        {
            return m_Parent is RectTransform parentRect ? parentRect.GetSize() : new Vector2(Screen.width, Screen.height);
        }

        internal override void CopyFrom(Transform source)
        {
            base.CopyFrom(source);
            if (source is RectTransform rectSource)
            {
                sizeDelta = rectSource.sizeDelta;
                anchorMin = rectSource.anchorMin;
                anchorMax = rectSource.anchorMax;
                pivot = rectSource.pivot;
            }
        }
    }
}
