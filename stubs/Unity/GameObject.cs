// Stand-in for UnityEngine.GameObject (Unity engine, not available here): components, activation, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsLive;
        internal bool m_IsPrefab;
        internal bool m_IsKept;

        public GameObject(string name) : this(name, false)
        {
            m_IsLive = true;
            Engine.AddRoot(this);
        }

        internal GameObject(string name, bool withRectTransform)
        {
            this.name = name;
            transform = withRectTransform ? new RectTransform() : new Transform();
            transform.m_GameObject = this;
            m_Components.Add(transform);
        }

        public Transform transform { get; }
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform current = transform; current != null; current = current.m_Parent)
                {
                    if (!current.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf != value)
            {
                m_ActiveSelf = value;
                Engine.Refresh(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return type.IsInstanceOfType(transform) ? transform : null;
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            Engine.RefreshComponent(component);
            return component;
        }

        public T GetComponent<T>() => m_Components.Find(component => component is T) is T found ? found : default(T);

        public Component GetComponent(Type type) => m_Components.Find(component => type.IsInstanceOfType(component));

        public T[] GetComponents<T>() => Array.ConvertAll(m_Components.FindAll(component => component is T).ToArray(), component => (T)(object)component);

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), component => (T)(object)component);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> found = new List<Component>();
            CollectInChildren(type, includeInactive, found);
            return found.ToArray();
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> found)
        {
            if (includeInactive || activeInHierarchy)
            {
                found.AddRange(m_Components.FindAll(component => type.IsInstanceOfType(component)));
                foreach (Transform child in transform.m_Children)
                {
                    child.m_GameObject.CollectInChildren(type, includeInactive, found);
                }
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.m_Parent)
            {
                T found = current.m_GameObject.GetComponent<T>();
                if (found != null && current.m_GameObject.activeInHierarchy)
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Unity's GameObject.Find also accepts a slash-separated hierarchy path. This stub
        /// compares only the whole name against each active object.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject root in Engine.roots)
            {
                GameObject found = FindActive(root, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static GameObject FindActive(GameObject gameObject, string name)
        {
            if (!gameObject.m_ActiveSelf)
            {
                return null;
            }
            if (gameObject.name == name)
            {
                return gameObject;
            }
            foreach (Transform child in gameObject.transform.m_Children)
            {
                GameObject found = FindActive(child.m_GameObject, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
