// Stand-in for UnityEngine.Resources, ScriptableObject, ExecuteInEditMode and UnityEngine.SceneManagement.SceneManager (Unity engine, not available here).
using System;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject))
            {
                return Engine.LoadPrefab(path) as T;
            }
            if (typeof(Component).IsAssignableFrom(typeof(T)))
            {
                return Engine.LoadPrefab(path)?.GetComponent(typeof(T)) as T;
            }
            // Types such as Texture or TextAsset give null here, though Unity's Resources.Load
            // loads them.
            return typeof(ScriptableObject).IsAssignableFrom(typeof(T)) ? Engine.LoadAsset(path, typeof(T)) as T : null;
        }
    }

    public class ScriptableObject : Object
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}
