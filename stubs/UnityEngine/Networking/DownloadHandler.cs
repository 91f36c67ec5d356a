// Stand-in for Unity's download and upload handlers (UnityEngine.Networking): DownloadHandler,
// DownloadHandlerBuffer, UploadHandler and UploadHandlerRaw; written for this project, not Unity's code.
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler
    {
        private byte[] _data;

        public byte[] data
        {
            get { return _data; }
        }

        /// <summary>The body as UTF-8 text (a leading byte-order mark dropped); empty when there is none.</summary>
        public string text
        {
            get
            {
                if (_data == null)
                {
                    return string.Empty;
                }
                string s = Encoding.UTF8.GetString(_data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        /// <summary>Takes the whole body; called on the request's worker thread.</summary>
        internal void Receive(byte[] body)
        {
            _data = body;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }

        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}
