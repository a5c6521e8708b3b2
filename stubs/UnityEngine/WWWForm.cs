// Stand-in for Unity's UnityEngine.WWWForm: form fields for a WWW POST, sent URL-encoded, or as
// multipart/form-data once a binary part is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        class Part
        {
            public string name;
            public byte[] data;
            public string fileName;
            public string mimeType;
        }

        readonly List<Part> _parts = new List<Part>();
        readonly string _boundary = Guid.NewGuid().ToString("N");
        bool _multipart;

        public void AddField(string fieldName, string value)
        {
            // A null value gives an empty field in this stub, unlike Unity, whose encoding of a
            // null string throws.
            _parts.Add(new Part { name = fieldName, data = Encoding.UTF8.GetBytes(value ?? "") });
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            _multipart = true;
            _parts.Add(new Part { name = fieldName, data = contents, fileName = fileName ?? fieldName + ".dat", mimeType = mimeType ?? "application/octet-stream" });
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = _multipart ? "multipart/form-data; boundary=\"" + _boundary + "\"" : "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                MemoryStream body = new MemoryStream();
                if (!_multipart)
                {
                    for (int i = 0; i < _parts.Count; i++)
                    {
                        string pair = (i > 0 ? "&" : "") + Uri.EscapeDataString(_parts[i].name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(_parts[i].data));
                        Write(body, pair);
                    }
                    return body.ToArray();
                }
                foreach (Part p in _parts)
                {
                    Write(body, "--" + _boundary + "\r\nContent-Disposition: form-data; name=\"" + p.name + "\"");
                    if (p.fileName != null) Write(body, "; filename=\"" + p.fileName + "\"\r\nContent-Type: " + p.mimeType);
                    else Write(body, "\r\nContent-Type: text/plain; charset=\"utf-8\"");
                    Write(body, "\r\n\r\n");
                    body.Write(p.data, 0, p.data.Length);
                    Write(body, "\r\n");
                }
                Write(body, "--" + _boundary + "--\r\n");
                return body.ToArray();
            }
        }

        static void Write(MemoryStream stream, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            stream.Write(b, 0, b.Length);
        }
    }
}
