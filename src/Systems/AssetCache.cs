/*
 * Keeps downloaded files under the app's persistent data folder, plus a JSON index of the version
 * each file was saved with, so a file is reused only while its recorded version matches the
 * version a caller supplies. Every method shares the static path-to-record map. LoadCache fills it
 * from the index file, AddAssetToCache writes a file and records it, and SaveCache writes the map
 * back, so additions are lost unless SaveCache runs afterwards. IsAssetCached deletes a file whose
 * version no longer matches. ClearCache removes every indexed file, the index and any directories
 * left empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;


namespace Systems
{
    public class AssetCache
    {
        /// <summary>
        /// One index entry: a path relative to the persistent data folder and the version stored
        /// for it; two entries are equal only when both fields match.
        /// </summary>
        [Serializable]
        private class AssetData
        {
            public string path;
            public int version;

            public AssetData(string path, int version)
            {
                this.path = path;
                this.version = version;
            }

            public override bool Equals(object obj)
            {
                AssetData other = obj as AssetData;
                if(other == null)
                {
                    return false;
                }
                return other.version == version && other.path == path;
            }

            public override int GetHashCode()
            {
                // Entries that are equal under Equals share both fields and so get the same hash.
                return version * path.GetHashCode();
            }
        }

        /// <summary>
        /// JsonUtility serializes objects rather than bare collections, so the index is stored as
        /// this wrapper with an array field.
        /// </summary>
        [Serializable]
        private class AssetList
        {
            public AssetData[] cachedAssets;

            public AssetList(ICollection<AssetData> cachedAssets)
            {
                // Sizes the array to the collection's count and copies every entry into it in the
                // collection's enumeration order.
                this.cachedAssets = new AssetData[cachedAssets.Count];
                cachedAssets.CopyTo(this.cachedAssets, 0);
            }
        }

        /// <summary>
        /// Index keyed by relative path; it starts empty and holds at most one record per path.
        /// </summary>
        static Dictionary<string, AssetData> m_CachedAssets = new Dictionary<string, AssetData>();



        public static void LoadCache()
        {
            // The index file sits at the root of the persistent data folder; if it is absent, the
            // current map is left as it is.
            string fileLocation = Path.Combine(Application.persistentDataPath, "cache_versions.txt");
            if(!File.Exists(fileLocation))
            {
                return;
            }

            try
            {
                string json = File.ReadAllText(fileLocation);
                AssetList cachedData = JsonUtility.FromJson<AssetList>(json);

                // The map is replaced only after the file has been read and parsed; if a later
                // step throws, the exception is logged and the map stays partly filled.
                m_CachedAssets = new Dictionary<string, AssetData>();
                foreach (AssetData assetData in cachedData.cachedAssets)
                {
                    // When the file lists the same path twice, the first record is kept, e.g.
                    // entries (a.png, 2) then (a.png, 3) leave version 2.
                    if(!m_CachedAssets.ContainsKey(assetData.path))
                    {
                        m_CachedAssets[assetData.path] = assetData;
                    }
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        /// <summary>
        /// A missing file reports false without touching the index. When the file exists but has no
        /// record or a different version, it is deleted so the stale copy is not read later, e.g.
        /// recorded version 3 with webVersion 4 removes the file and returns false; the index
        /// record itself stays.
        /// </summary>
        public static bool IsAssetCached(string path, int webVersion)
        {
            string fileLocation = Path.Combine(Application.persistentDataPath, path);
            
            if(!File.Exists(fileLocation))
            {
                return false;
            }

            AssetData cachedData;
            
            if(!m_CachedAssets.TryGetValue(path, out cachedData) || cachedData.version != webVersion)
            {
                File.Delete(fileLocation);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads whatever file is present without consulting the index or its version, and returns
        /// null when there is none.
        /// </summary>
        public static byte[] GetAsset(string path)
        {
            //do nothing if we don't have this
            string fileLocation = Path.Combine(Application.persistentDataPath, path);
            if(!File.Exists(fileLocation))
            {
                return null;
            }

            return File.ReadAllBytes(fileLocation);
        }

        /// <summary>
        /// Records the version in memory before writing; the index file changes only when SaveCache
        /// runs.
        /// </summary>
        public static void AddAssetToCache(string path, int version, byte[] data)
        {
            m_CachedAssets[path] = new AssetData(path, version);

            string fileLocation = Path.Combine(Application.persistentDataPath, path);

            //assure that the file (and its directory, if need be) exist
            FileInfo info = new FileInfo(fileLocation);
            // For a path with folders such as maps/area1.png, the maps folder is created under the
            // persistent data folder; an existing folder is left as is.
            info.Directory.Create();

            File.WriteAllBytes(fileLocation, data);
        }

        public static void SaveCache()
        {
            string fileLocation = Path.Combine(Application.persistentDataPath, "cache_versions.txt");
            // Writes every record currently in the map, pretty-printed, overwriting the previous
            // index.
            string json = JsonUtility.ToJson(new AssetList(m_CachedAssets.Values), true);
            File.WriteAllText(fileLocation, json);
        }



        public static void ClearCache()
        {
            // Reloading replaces the map with the saved index when that file exists, so records
            // added since the last SaveCache are not visited.
            try
            {
                //ensure we have the latest information
                LoadCache();

                // Only files listed in the index are deleted; a failure on one file is ignored so
                // the rest are still removed.
                foreach(AssetData asset in m_CachedAssets.Values)
                {
                    string fileLocation = Path.Combine(Application.persistentDataPath, asset.path);
                    try
                    {
						if(File.Exists(fileLocation))
                        	File.Delete(fileLocation);
                    }
                    catch (Exception) { }
                }
                m_CachedAssets.Clear();
                string cacheLocation = Path.Combine(Application.persistentDataPath, "cache_versions.txt");
				if(File.Exists(cacheLocation))
                	File.Delete(cacheLocation);
                // Walks the whole persistent data folder and removes directories left with no
                // entries, including the folder itself if nothing remains; any exception here or
                // earlier ends the clear silently.
                DeleteEmptyDirectory(Application.persistentDataPath);
            }
            catch (Exception) { }
        }

        private static void DeleteEmptyDirectory(string directoryPath)
        {
            // Children are pruned first so that a folder holding only empty folders is itself
            // empty when tested.
            DeleteEmptySubDirectories(directoryPath);

            if(!Directory.EnumerateFileSystemEntries(directoryPath).Any())
            {
                Directory.Delete(directoryPath);
            }
        }

        private static void DeleteEmptySubDirectories(string directoryPath)
        {
            foreach(string subdir in Directory.GetDirectories(directoryPath))
            {
                // Post-order recursion: for a/b with b empty, b is deleted before a is tested, so
                // a goes too.
                DeleteEmptySubDirectories(subdir);
                if(!Directory.EnumerateFileSystemEntries(subdir).Any())
                {
                    Directory.Delete(subdir);
                }
            }
        }
    }
}
