// Stand-in for UnityEngine.PlayerPrefs (Unity engine, not available here): kept in prefs.json in Application.persistentDataPath.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity writes preferences to disk on Save or when the application quits. Here, every
    /// SetString, DeleteKey and DeleteAll rewrites prefs.json at once, so Save only repeats that
    /// write. The file is read again whenever Application.persistentDataPath changes.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly object m_Lock = new object();
        private static JObject m_Values;
        private static string m_LoadedFrom;

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (m_Lock)
            {
                JToken value = Load()[key];
                return value != null && value.Type == JTokenType.String ? (string)value : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            Change(values => values[key] = value ?? "");
        }

        public static bool HasKey(string key)
        {
            lock (m_Lock)
            {
                return Load().ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            Change(values => values.Remove(key));
        }

        public static void DeleteAll()
        {
            Change(values => values.RemoveAll());
        }

        public static void Save()
        {
            lock (m_Lock)
            {
                Write(Load());
            }
        }

        private static void Change(Action<JObject> change)
        {
            lock (m_Lock)
            {
                JObject values = Load();
                change(values);
                Write(values);
            }
        }

        private static string GetFilePath(string folder)
        {
            return Path.Combine(folder, "prefs.json");
        }

        private static JObject Load()
        {
            string folder = Application.persistentDataPath;
            if (m_Values != null && m_LoadedFrom == folder)
            {
                return m_Values;
            }
            m_LoadedFrom = folder;
            m_Values = new JObject();
            string path = GetFilePath(folder);
            if (File.Exists(path))
            {
                try
                {
                    m_Values = JObject.Parse(File.ReadAllText(path));
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is JsonException)
                {
                    Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + exception.Message);
                }
            }
            return m_Values;
        }

        private static void Write(JObject values)
        {
            string path = GetFilePath(m_LoadedFrom);
            try
            {
                Directory.CreateDirectory(m_LoadedFrom);
                File.WriteAllText(path, values.ToString(Formatting.Indented));
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                Debug.LogWarning("PlayerPrefs: could not write " + path + ": " + exception.Message);
            }
        }
    }
}
