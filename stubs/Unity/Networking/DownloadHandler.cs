// Stand-in for UnityEngine.Networking.DownloadHandler and DownloadHandlerBuffer (Unity engine, not available here): the received body.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        private volatile byte[] m_Data;

        protected DownloadHandler()
        {
        }

        public byte[] data => m_Data;

        public string text => m_Data == null ? "" : Encoding.UTF8.GetString(m_Data);

        internal void SetData(byte[] received)
        {
            m_Data = received;
        }

        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
