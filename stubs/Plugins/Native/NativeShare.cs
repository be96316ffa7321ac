// Stand-in for the NativeShare plug-in (global class NativeShare): collects what the game would hand to
// the device's share sheet and, on Share(), writes it with Debug.Log instead of opening the sheet.
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class NativeShare
{
    readonly List<string> files = new List<string>();
    readonly List<string> mimes = new List<string>();
    string subject = string.Empty;
    string text = string.Empty;
    string title = string.Empty;

    public NativeShare AddFile(string filePath, string mime = null)
    {
        if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
        {
            files.Add(filePath);
            mimes.Add(mime ?? string.Empty);
        }
        else
        {
            Debug.LogError("Share Error: file does not exist at path or permission denied: " + filePath);
        }
        return this;
    }

    public NativeShare SetSubject(string subject)
    {
        this.subject = subject ?? string.Empty;
        return this;
    }

    public NativeShare SetText(string text)
    {
        this.text = text ?? string.Empty;
        return this;
    }

    public NativeShare SetTitle(string title)
    {
        this.title = title ?? string.Empty;
        return this;
    }

    /// <summary>Logs the share sheet's contents: title, subject, text and each file with its size.</summary>
    public void Share()
    {
        if (files.Count == 0 && subject.Length == 0 && text.Length == 0)
        {
            Debug.LogWarning("Share Error: attempting to share nothing!");
            return;
        }
        var sb = new StringBuilder("[NativeShare] share sheet");
        if (title.Length > 0) sb.Append(" \"").Append(title).Append('"');
        if (subject.Length > 0) sb.Append(" subject \"").Append(subject).Append('"');
        if (text.Length > 0) sb.Append(" text \"").Append(text).Append('"');
        for (int i = 0; i < files.Count; i++)
        {
            sb.Append(" file ").Append(files[i]).Append(" (").Append(new FileInfo(files[i]).Length).Append(" bytes");
            if (mimes[i].Length > 0) sb.Append(", ").Append(mimes[i]);
            sb.Append(')');
        }
        Debug.Log(sb.ToString());
    }
}
