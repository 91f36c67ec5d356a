// Stand-in for Unity's WWWForm (UnityEngine); written for this project, not Unity's code.
// Fields are sent URL-encoded (application/x-www-form-urlencoded, UTF-8).
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            // A null value is sent as an empty field here, while Unity's AddField throws on a null
            // value.
            _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
            }
        }

        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var pair in _fields)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append('&');
                    }
                    sb.Append(WebUtility.UrlEncode(pair.Key)).Append('=').Append(WebUtility.UrlEncode(pair.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
