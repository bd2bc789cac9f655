// Stand-in for UnityEngine.Networking.UploadHandler and UploadHandlerRaw (Unity engine, not available here): the request body.
using System;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        protected UploadHandler(byte[] data)
        {
            this.data = data;
        }

        public byte[] data { get; }
        public string contentType { get; set; }

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
            : base(data)
        {
        }
    }
}
