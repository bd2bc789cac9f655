/*
 * Downloads a set of images one at a time into the asset cache. The constructor drops requests
 * whose path is already cached at the requested version, and also repeated destination paths.
 * DownloadImages then walks the remaining requests in order: each step starts a web request
 * coroutine on the owner, and its completion advances to the next index. After the last request,
 * the cache is saved and the completion callback runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Data.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Systems.Networking
{
    public class ImageDownloader
    {
        public class Request
        {
            public string url { get; private set; }
            public string destinationPath { get; private set; }
            /// <summary>
            /// Compared with the cached entry's version to decide whether a download is needed.
            /// </summary>
            public int version { get; private set; }
            /// <summary>
            /// When set, the image is fetched with a POST carrying this request as JSON instead of
            /// with a GET.
            /// </summary>
            public JsonRequest json { get; private set; }

            public Request(string url, string destinationPath, int version, JsonRequest json = null)
            {
                this.url = url;
                this.destinationPath = destinationPath;
                this.version = version;
                this.json = json;
            }
        }

        /// <summary>
        /// Coroutines run on this component, so if it is destroyed or deactivated mid-download the
        /// sequence stops and the callback never runs.
        /// </summary>
        private MonoBehaviour m_CoroutineOwner;
        private Request[] m_Requests;
        private Action<ImageDownloader> m_OnDownloadsComplete;
        private bool m_DownloadStarted;

        private int m_CurrentIndex;

        private UnityWebRequest m_CurrentRequest;

        public float progress
        {
            get
            {
                // Completed images count as whole fractions, and the active download adds its
                // share of one slot. With 4 requests, index 1 and the current download at 0.5,
                // progress is 0.25 + 0.125 = 0.375.
                float result = m_Requests.Length == 0 ? 1.0f : (float)m_CurrentIndex / m_Requests.Length;
                if (m_CurrentRequest != null)
                {
                    result += m_CurrentRequest.downloadProgress * (1.0f / m_Requests.Length);
                }
                return result;
            }
        }

        public ImageDownloader(Request[] requests, MonoBehaviour coroutineOwner, Action<ImageDownloader> onDownloadsComplete = null)
        {
            List<Request> uncachedRequests = new List<Request>();
            List<string> usedPaths = new List<string>();
            for (int i = 0; i < requests.Length; i++)
            {
                // The first request for a path wins; later ones with the same destination are
                // skipped even if their URL or version differs.
                if (!AssetCache.IsAssetCached(requests[i].destinationPath, requests[i].version) &&
                    !usedPaths.Contains(requests[i].destinationPath))
                {
                    uncachedRequests.Add(requests[i]);
                    usedPaths.Add(requests[i].destinationPath);
                }
            }
            m_Requests = uncachedRequests.ToArray();
            m_CoroutineOwner = coroutineOwner;
            m_OnDownloadsComplete = onDownloadsComplete;
        }

        public void DownloadImages()
        {
            if (m_DownloadStarted)
            {
                throw new Exception("Download already started!");
            }

            m_DownloadStarted = true;

            // With nothing to fetch, the callback runs at once inside this call, and the cache is
            // not saved.
            if (m_Requests.Length == 0)
            {
                AppConstants.LogVerbose("No images to download.");
                if (m_OnDownloadsComplete != null)
                {
                    m_OnDownloadsComplete(this);
                }
                return;
            }

            DownloadImage();
        }

        private void DownloadImage()
        {
            // The cache is checked again here, so an entry cached after construction is skipped;
            // runs of cached entries advance synchronously through GoToNextImage, which can invoke
            // the callback before DownloadImages returns.
            if (!AssetCache.IsAssetCached(m_Requests[m_CurrentIndex].destinationPath, m_Requests[m_CurrentIndex].version))
            {
                AppConstants.LogVerbose("Downloading image: " + m_Requests[m_CurrentIndex].url);

                UnityWebRequest request;
                if (m_Requests[m_CurrentIndex].json == null)
                {
                    request = UnityWebRequest.Get(m_Requests[m_CurrentIndex].url);
                }
                else
                {
                    string jsonString = m_Requests[m_CurrentIndex].json.ToJson();
                    // Put is used to attach the UTF-8 body, and the verb is then switched to POST.
                    request = UnityWebRequest.Put(m_Requests[m_CurrentIndex].url, System.Text.Encoding.UTF8.GetBytes(jsonString));
                    request.method = UnityWebRequest.kHttpVerbPOST;
                    request.SetRequestHeader("Content-Type", "application/json");
                }

                request.downloadHandler = new DownloadHandlerBuffer();
                m_CurrentRequest = request;
                m_CoroutineOwner.StartCoroutine(OnGetImageResponse(request));
            }
            else
            {
                AppConstants.LogVerbose("Cached image found for: " + m_Requests[m_CurrentIndex].url + " with version: " + m_Requests[m_CurrentIndex].version);
                GoToNextImage();
            }
        }

        private IEnumerator OnGetImageResponse(UnityWebRequest request)
        {
            yield return request.SendWebRequest();
            // A failed image is only logged; the sequence still moves on, and the callback gets no
            // per-image result.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning("Failed to get image at " + request.url);
            }
            else
            {
                AppConstants.LogVerbose("Image downloaded. Writing image to disk.");
                byte[] data = request.downloadHandler.data;
                AssetCache.AddAssetToCache(m_Requests[m_CurrentIndex].destinationPath, m_Requests[m_CurrentIndex].version, data);
            }
            request.Dispose();
            GoToNextImage();
        }

        private void GoToNextImage()
        {
            // Clearing the current request before advancing keeps progress from counting a
            // finished download twice.
            m_CurrentRequest = null;
            m_CurrentIndex++;
            if (m_CurrentIndex < m_Requests.Length)
            {
                DownloadImage();
            }
            else
            {
                AssetCache.SaveCache();
                AppConstants.LogVerbose("All images downloaded.");
                if (m_OnDownloadsComplete != null)
                {
                    m_OnDownloadsComplete(this);
                }
            }
        }
    }
}
