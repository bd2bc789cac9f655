// Stand-in for the Unity player loop (Unity engine, not available here): host API to build scenes and prefabs, run frames, deliver messages, destroy objects.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Engine
    {
        private sealed class MainThreadContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback callback, object state) => m_Queue.Enqueue((callback, state));

            public override SynchronizationContext CreateCopy() => this;
        }

        private const float FrameSeconds = 1.0f / 60.0f;
        private static readonly List<GameObject> m_Roots = new List<GameObject>();
        private static readonly List<Object> m_PendingDestroys = new List<Object>();
        private static readonly Dictionary<string, Action> m_Scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, (Type type, Action<GameObject> setup)> m_PrefabTypes = new Dictionary<string, (Type, Action<GameObject>)>();
        private static readonly Dictionary<string, GameObject> m_Prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> m_Messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly MainThreadContext m_Context = new MainThreadContext();
        private static readonly Stopwatch m_Clock = Stopwatch.StartNew();
        private static List<GameObject> m_SceneWakes;
        private static string m_PendingScene;
        private static double m_LastStepTime = -1;

        public static bool isRunning { get; internal set; } = true;

        public static IEnumerable<GameObject> roots => m_Roots.FindAll(root => root != null);

        internal static float time { get; private set; }

        internal static double realtime => m_Clock.Elapsed.TotalSeconds;

        public static void Reset()
        {
            for (int pass = 0; pass < 10 && m_Roots.Count > 0; pass++)
            {
                m_Roots.ToArray().ForEach(DestroyNow);
            }
            m_Roots.Clear();
            m_PendingDestroys.Clear();
            m_Prefabs.Clear();
            m_Assets.Clear();
            m_Context.m_Queue.Clear();
            m_PendingScene = null;
            m_SceneWakes = null;
            m_LastStepTime = -1;
            CoroutineScheduler.Clear();
            SerializedData.Clear();
            Input.Clear();
            EventSystem.Clear();
            isRunning = true;
        }

        public static void RegisterScene(string name, Action build) => m_Scenes[name] = build;

        public static void RegisterPrefab(string path, Type rootComponent, Action<GameObject> setup = null)
        {
            m_PrefabTypes[path] = (rootComponent, setup);
            m_Prefabs.Remove(path);
        }

        public static GameObject Create(Type rootComponent, string name, Transform parent = null, Action<GameObject> setup = null)
        {
            SynchronizationContext.SetSynchronizationContext(m_Context);
            GameObject gameObject = SerializedData.Build(rootComponent, name, parent, false);
            setup?.Invoke(gameObject);
            SerializedData.Normalize(gameObject);
            if (m_SceneWakes != null && parent == null)
            {
                m_SceneWakes.Add(gameObject);
            }
            else if (parent == null || parent.gameObject.m_IsLive)
            {
                Wake(gameObject);
            }
            return gameObject;
        }

        public static T Create<T>(string name, Transform parent = null, Action<T> setup = null) where T : Component
        {
            return Create(typeof(T), name, parent, created => setup?.Invoke(created.GetComponent<T>())).GetComponent<T>();
        }

        public static GameObject AddChild(GameObject parent, Type component, string name)
        {
            GameObject child = SerializedData.Build(component, name, parent.transform, false);
            if (parent.m_IsLive)
            {
                SerializedData.Normalize(child);
                Wake(child);
            }
            return child;
        }

        public static T AddChild<T>(GameObject parent, string name) where T : Component => AddChild(parent, typeof(T), name).GetComponent<T>();

        public static void Set(object target, string field, object value) => SerializedData.SetField(target, field, value);

        public static void AddPersistentListener(UnityEventBase unityEvent, Object target, string methodName)
        {
            unityEvent.AddPersistentCall(target, methodName, null, false);
        }

        public static void AddPersistentListener(UnityEventBase unityEvent, Object target, string methodName, object argument)
        {
            unityEvent.AddPersistentCall(target, methodName, argument, true);
        }

        public static void Step()
        {
            SynchronizationContext.SetSynchronizationContext(m_Context);
            double now = m_Clock.Elapsed.TotalSeconds;
            // Delta time is capped at 0.1 s here, while Unity's default Time.maximumDeltaTime is
            // about a third of a second, so a slow frame advances game time less than it would in
            // Unity.
            Time.deltaTime = m_LastStepTime < 0 ? FrameSeconds : (float)Math.Min(0.1, now - m_LastStepTime);
            m_LastStepTime = now;
            time += Time.deltaTime;
            Time.frameCount++;
            Input.BeginFrame();
            for (int count = m_Context.m_Queue.Count; count > 0 && m_Context.m_Queue.TryDequeue(out var work); count--)
            {
                Guard(() => work.callback(work.state));
            }
            List<Behaviour> behaviours = new List<Behaviour>();
            m_Roots.ToArray().ForEach(root => CollectBehaviours(root, behaviours));
            foreach (Behaviour behaviour in behaviours)
            {
                if (IsRunnable(behaviour) && !behaviour.m_Started)
                {
                    behaviour.m_Started = true;
                    if (SendMessage(behaviour, "Start") is IEnumerator routine && behaviour is MonoBehaviour owner)
                    {
                        owner.StartCoroutine(routine);
                    }
                }
            }
            foreach (Behaviour behaviour in behaviours)
            {
                if (IsRunnable(behaviour) && behaviour.m_Started)
                {
                    behaviour.OnEngineUpdate();
                    SendMessage(behaviour, "Update");
                }
            }
            CoroutineScheduler.Step();
            // Each frame runs only Start, Update, coroutines and LateUpdate. Unlike Unity's loop,
            // it never sends FixedUpdate, OnGUI or the rendering and physics messages.
            behaviours.FindAll(behaviour => IsRunnable(behaviour) && behaviour.m_Started).ForEach(behaviour => SendMessage(behaviour, "LateUpdate"));
            while (m_PendingDestroys.Count > 0)
            {
                Object[] batch = m_PendingDestroys.ToArray();
                m_PendingDestroys.Clear();
                batch.ForEach(DestroyNow);
            }
            if (m_PendingScene != null)
            {
                string scene = m_PendingScene;
                m_PendingScene = null;
                LoadSceneNow(scene);
            }
            Input.EndFrame();
        }

        public static void Run(float seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (isRunning && watch.Elapsed.TotalSeconds < seconds)
            {
                StepPaced();
            }
        }

        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (!isRunning || watch.Elapsed.TotalSeconds >= timeoutSeconds)
                {
                    return false;
                }
                StepPaced();
            }
            return true;
        }

        private static void StepPaced()
        {
            double frameStart = m_Clock.Elapsed.TotalSeconds;
            Step();
            double remaining = FrameSeconds - (m_Clock.Elapsed.TotalSeconds - frameStart);
            if (remaining > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(remaining));
            }
        }

        private static void ForEach<T>(this T[] items, Action<T> action) => Array.ForEach(items, action);

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception is TargetInvocationException && exception.InnerException != null ? exception.InnerException : exception);
            }
        }

        private static bool IsRunnable(Behaviour behaviour)
        {
            return !behaviour.m_IsDestroyed && behaviour.m_Awoken && behaviour.isActiveAndEnabled && behaviour.m_GameObject.m_IsLive;
        }

        private static void CollectBehaviours(GameObject gameObject, List<Behaviour> behaviours)
        {
            if (gameObject.m_IsLive && gameObject.m_ActiveSelf && !gameObject.m_IsDestroyed)
            {
                gameObject.m_Components.ForEach(component => { if (component is Behaviour behaviour) behaviours.Add(behaviour); });
                gameObject.transform.m_Children.ForEach(child => CollectBehaviours(child.m_GameObject, behaviours));
            }
        }

        internal static void AddRoot(GameObject gameObject)
        {
            if (!m_Roots.Contains(gameObject))
            {
                m_Roots.Add(gameObject);
            }
        }

        internal static void RemoveRoot(GameObject gameObject) => m_Roots.Remove(gameObject);

        internal static void Wake(GameObject gameObject)
        {
            SetLive(gameObject);
            Refresh(gameObject);
        }

        private static void SetLive(GameObject gameObject)
        {
            gameObject.m_IsLive = true;
            gameObject.transform.m_Children.ForEach(child => SetLive(child.m_GameObject));
        }

        internal static void Refresh(GameObject gameObject)
        {
            if (gameObject.m_IsLive && !gameObject.m_IsDestroyed)
            {
                gameObject.m_Components.ToArray().ForEach(RefreshComponent);
                gameObject.transform.m_Children.ToArray().ForEach(child => { if (child.m_Parent == gameObject.transform) Refresh(child.m_GameObject); });
            }
        }

        internal static void RefreshComponent(Component component)
        {
            GameObject gameObject = component.m_GameObject;
            if (!gameObject.m_IsLive || component.m_IsDestroyed)
            {
                return;
            }
            if (!component.m_Awoken && gameObject.activeInHierarchy)
            {
                component.m_Awoken = true;
                component.OnEngineAwake();
                SendMessage(component, "Awake");
            }
            if (component is Behaviour behaviour && component.m_Awoken && !component.m_IsDestroyed)
            {
                bool shouldBeEnabled = behaviour.enabled && gameObject.activeInHierarchy;
                if (shouldBeEnabled != component.m_EnableSent)
                {
                    component.m_EnableSent = shouldBeEnabled;
                    if (shouldBeEnabled)
                    {
                        component.OnEngineEnable();
                    }
                    else
                    {
                        component.OnEngineDisable();
                    }
                    SendMessage(component, shouldBeEnabled ? "OnEnable" : "OnDisable");
                }
            }
        }

        internal static object SendMessage(Component target, string message)
        {
            if (!m_Messages.TryGetValue((target.GetType(), message), out MethodInfo method))
            {
                for (Type current = target.GetType(); method == null && current != typeof(Component); current = current.BaseType)
                {
                    method = current.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                m_Messages[(target.GetType(), message)] = method;
            }
            object result = null;
            if (method != null)
            {
                Guard(() => result = method.Invoke(target, null));
            }
            return result;
        }

        internal static void DestroyLater(Object obj)
        {
            if (!obj.m_IsDestroyed && !m_PendingDestroys.Contains(obj))
            {
                m_PendingDestroys.Add(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            // Unity refuses to destroy a Transform and logs an error. This stub skips it silently
            // and leaves the object alive.
            if (obj.m_IsDestroyed || obj is Transform)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                SendDestroyMessages(gameObject);
                gameObject.transform.m_Parent?.m_Children.Remove(gameObject.transform);
                m_Roots.Remove(gameObject);
                MarkDestroyed(gameObject);
            }
            else if (obj is Component component)
            {
                SendDestroyMessages(component);
                component.m_IsDestroyed = true;
                component.m_GameObject.m_Components.Remove(component);
            }
            obj.m_IsDestroyed = true;
        }

        private static void SendDestroyMessages(GameObject gameObject)
        {
            gameObject.m_Components.ToArray().ForEach(SendDestroyMessages);
            gameObject.transform.m_Children.ToArray().ForEach(child => SendDestroyMessages(child.m_GameObject));
        }

        private static void SendDestroyMessages(Component component)
        {
            if (component.m_EnableSent)
            {
                component.m_EnableSent = false;
                component.OnEngineDisable();
                SendMessage(component, "OnDisable");
            }
            if (component.m_Awoken)
            {
                component.m_Awoken = false;
                SendMessage(component, "OnDestroy");
                component.OnEngineDestroy();
            }
        }

        private static void MarkDestroyed(GameObject gameObject)
        {
            gameObject.m_IsDestroyed = true;
            gameObject.m_Components.ForEach(component => component.m_IsDestroyed = true);
            gameObject.transform.m_Children.ForEach(child => MarkDestroyed(child.m_GameObject));
        }

        internal static void LoadScene(string name) => m_PendingScene = name;

        private static void LoadSceneNow(string name)
        {
            m_Roots.FindAll(root => !root.m_IsKept).ForEach(DestroyNow);
            if (!m_Scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            m_SceneWakes = new List<GameObject>();
            Guard(build);
            List<GameObject> wakes = m_SceneWakes;
            m_SceneWakes = null;
            wakes.FindAll(gameObject => gameObject != null).ForEach(Wake);
        }

        internal static GameObject LoadPrefab(string path)
        {
            if (!m_Prefabs.TryGetValue(path, out GameObject prefab) && m_PrefabTypes.TryGetValue(path, out var entry))
            {
                prefab = SerializedData.Build(entry.type, Path.GetFileName(path), null, true);
                entry.setup?.Invoke(prefab);
                SerializedData.Normalize(prefab);
                m_Prefabs[path] = prefab;
            }
            return prefab;
        }

        internal static Object LoadAsset(string path, Type type)
        {
            if (!m_Assets.TryGetValue(path, out Object asset))
            {
                asset = SerializedData.LoadScriptableObject(path, type);
                m_Assets[path] = asset;
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }
    }
}
