// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity engine, not available here): real HTTP through one shared HttpClient, run on the thread pool.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Sends real HTTP through one shared HttpClient on the thread pool and reports the outcome
    /// through isDone, result, error and responseCode. Unlike Unity, it has no timeout property, so
    /// HttpClient's default 100-second timeout applies to every request. Unity's default timeout of
    /// 0 waits without limit.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";

        /// <summary>
        /// Unity's UnityWebRequest.Result also has DataProcessingError. This stub never reports a
        /// failure in the download handler, so that value does not exist here.
        /// </summary>
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient m_Client = new HttpClient();

        private readonly object m_Lock = new object();
        private readonly List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();
        private readonly CancellationTokenSource m_Cancellation = new CancellationTokenSource();
        private volatile bool m_IsDone;
        private bool m_Sent;
        private volatile Result m_Result = Result.InProgress;
        private long m_ResponseCode;
        private volatile string m_Error;
        private volatile float m_DownloadProgress;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public bool isDone => m_IsDone;
        public Result result => m_Result;
        public long responseCode => Interlocked.Read(ref m_ResponseCode);
        public string error => m_Error;
        public float downloadProgress => m_IsDone ? 1.0f : m_DownloadProgress;

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Put(string url, byte[] bodyData)
        {
            return new UnityWebRequest(url, kHttpVerbPUT) { uploadHandler = new UploadHandlerRaw(bodyData), downloadHandler = new DownloadHandlerBuffer() };
        }

        public void SetRequestHeader(string name, string value)
        {
            m_Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            }
            m_Sent = true;
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation(this);
            HttpRequestMessage message;
            try
            {
                message = CreateMessage();
            }
            catch (Exception exception) when (exception is UriFormatException || exception is ArgumentException || exception is InvalidOperationException)
            {
                Complete(Result.ConnectionError, "Malformed URL");
                return operation;
            }
            Task.Run(() => Send(message, m_Cancellation.Token));
            return operation;
        }

        public void Abort()
        {
            if (!m_Sent || m_IsDone)
            {
                return;
            }
            m_Cancellation.Cancel();
            Complete(Result.ConnectionError, "Request aborted");
        }

        public void Dispose()
        {
            Abort();
            uploadHandler?.Dispose();
            downloadHandler?.Dispose();
        }

        private HttpRequestMessage CreateMessage()
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), new Uri(url, UriKind.Absolute));
            message.Headers.ConnectionClose = true; // a fresh connection for each request, none left idle between them
            string contentType = uploadHandler?.contentType;
            foreach (KeyValuePair<string, string> header in m_Headers)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = header.Value;
                }
                else
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            if (uploadHandler?.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/octet-stream");
            }
            return message;
        }

        private async Task Send(HttpRequestMessage message, CancellationToken cancellation)
        {
            try
            {
                using HttpResponseMessage response = await m_Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancellation).ConfigureAwait(false);
                long code = (long)response.StatusCode;
                Interlocked.Exchange(ref m_ResponseCode, code);
                long? expected = response.Content.Headers.ContentLength;
                MemoryStream body = new MemoryStream();
                using (Stream stream = await response.Content.ReadAsStreamAsync(cancellation).ConfigureAwait(false))
                {
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellation).ConfigureAwait(false)) > 0)
                    {
                        body.Write(buffer, 0, read);
                        if (expected > 0)
                        {
                            m_DownloadProgress = Math.Min(1.0f, (float)body.Length / expected.Value);
                        }
                    }
                }
                downloadHandler?.SetData(body.ToArray());
                if (code >= 400)
                {
                    Complete(Result.ProtocolError, "HTTP/" + response.Version.ToString(2) + " " + code + " " + response.ReasonPhrase);
                }
                else
                {
                    Complete(Result.Success, null);
                }
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
            {
                Complete(Result.ConnectionError, "Request aborted");
            }
            catch (OperationCanceledException)
            {
                // A cancellation that is not from Abort comes from HttpClient's own 100-second
                // timeout. A Unity request with its default timeout of 0 would not end this way.
                Complete(Result.ConnectionError, "Request timeout");
            }
            catch (HttpRequestException exception)
            {
                bool unresolved = exception.HttpRequestError == HttpRequestError.NameResolutionError;
                Complete(Result.ConnectionError, unresolved ? "Cannot resolve destination host" : "Cannot connect to destination host");
            }
            catch (Exception)
            {
                Complete(Result.ConnectionError, "Unknown Error");
            }
            finally
            {
                message.Dispose();
            }
        }

        private void Complete(Result requestResult, string requestError)
        {
            lock (m_Lock)
            {
                if (m_IsDone)
                {
                    return;
                }
                m_Error = requestError;
                m_Result = requestResult;
                m_IsDone = true;
            }
        }
    }
}
