// Stand-in for UnityEngine.WWWForm: form fields and files, encoded as application/x-www-form-urlencoded,
// or as multipart/form-data once a file is added (the boundary is made from the contents, so runs repeat).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        class Part
        {
            public string name;
            public byte[] content;
            public string fileName;
            public string mimeType;
            public Encoding encoding;
            public string text;
        }

        readonly List<Part> parts = new List<Part>();
        bool containsFiles;

        public WWWForm() { }

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }

        public void AddField(string fieldName, string value, Encoding e)
        {
            if (e == null) e = Encoding.UTF8;
            value = value ?? "";
            parts.Add(new Part
            {
                name = fieldName,
                content = e.GetBytes(value),
                mimeType = "text/plain; charset=\"" + e.WebName + "\"",
                encoding = e,
                text = value
            });
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            containsFiles = true;
            parts.Add(new Part
            {
                name = fieldName,
                content = contents ?? new byte[0],
                fileName = fileName ?? fieldName + ".dat",
                mimeType = mimeType ?? "application/octet-stream"
            });
        }

        public Dictionary<string, string> headers
        {
            get
            {
                var result = new Dictionary<string, string>();
                // The boundary is worked out afresh from the current parts on each read, unlike
                // Unity, which picks one at random when the form is made, so adding a part after
                // reading headers can make them name a boundary other than the one data then uses.
                result["Content-Type"] = containsFiles ? "multipart/form-data; boundary=" + Boundary() : "application/x-www-form-urlencoded";
                return result;
            }
        }

        public byte[] data
        {
            get
            {
                if (!containsFiles)
                {
                    var sb = new StringBuilder();
                    foreach (var p in parts)
                    {
                        if (sb.Length > 0) sb.Append('&');
                        sb.Append(UnityWebRequest.EscapeURL(p.name, p.encoding)).Append('=').Append(UnityWebRequest.EscapeURL(p.text, p.encoding));
                    }
                    return Encoding.ASCII.GetBytes(sb.ToString());
                }
                string boundary = Boundary();
                using (var stream = new MemoryStream())
                {
                    foreach (var p in parts)
                    {
                        var head = new StringBuilder();
                        head.Append("--").Append(boundary).Append("\r\n");
                        head.Append("Content-Type: ").Append(p.mimeType).Append("\r\n");
                        head.Append("Content-disposition: form-data; name=\"").Append(p.name).Append('"');
                        if (p.fileName != null) head.Append("; filename=\"").Append(p.fileName).Append('"');
                        head.Append("\r\n\r\n");
                        Write(stream, Encoding.UTF8.GetBytes(head.ToString()));
                        Write(stream, p.content);
                        Write(stream, Encoding.ASCII.GetBytes("\r\n"));
                    }
                    Write(stream, Encoding.ASCII.GetBytes("--" + boundary + "--\r\n"));
                    return stream.ToArray();
                }
            }
        }

        static void Write(Stream s, byte[] b) { s.Write(b, 0, b.Length); }

        // 40 hex characters from a hash of the parts, lengthened until no part contains it.
        string Boundary()
        {
            using (var sha = SHA1.Create())
            {
                foreach (var p in parts)
                {
                    var name = Encoding.UTF8.GetBytes(p.name ?? "");
                    sha.TransformBlock(name, 0, name.Length, null, 0);
                    sha.TransformBlock(p.content, 0, p.content.Length, null, 0);
                }
                sha.TransformFinalBlock(new byte[0], 0, 0);
                var boundary = Convert.ToHexString(sha.Hash).ToLowerInvariant();
                int salt = 0;
                while (Occurs(boundary)) boundary = boundary.Substring(0, 40) + (++salt).ToString();
                return boundary;
            }
        }

        bool Occurs(string boundary)
        {
            var needle = Encoding.ASCII.GetBytes(boundary);
            foreach (var p in parts)
                if (p.content.AsSpan().IndexOf(needle) >= 0) return true;
            return false;
        }
    }
}
