// Stand-in for the NativeGallery plug-in (global static class NativeGallery, the older API whose
// GetImageFromGallery still takes maxSize). There is no gallery here: the "picked" image is the file at
// NativeGallery.PickedImagePath, which the host or a test sets; when it is null or not an existing image
// file the player is taken to have cancelled and the callback gets null. LoadImageAtPath really decodes
// the file (PNG or JPEG) into a Texture2D, shrunk to maxSize when it is larger.
using System;
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }

    public delegate void MediaPickCallback(string path);

    /// <summary>The image file the player picks in the gallery (host or test setting); null: the player cancels.</summary>
    public static string PickedImagePath;

    /// <summary>"Opens" the gallery and hands the picked image's path (or null) to callback before returning.</summary>
    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*", int maxSize = -1)
    {
        string path = PickedImagePath;
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            if (!string.IsNullOrEmpty(path)) Debug.LogWarning("[NativeGallery] no file at " + path);
            path = null;
        }
        else if (!MatchesMime(path, mime))
        {
            Debug.LogWarning("[NativeGallery] " + path + " is not a " + mime + " file");
            path = null;
        }
        else if (maxSize > 0)
        {
            path = Downscaled(path, maxSize);
        }
        Debug.Log("[NativeGallery] gallery" + (string.IsNullOrEmpty(title) ? "" : " \"" + title + "\"") + ": " + (path ?? "nothing picked"));
        if (callback != null) callback(path);
        return Permission.Granted;
    }

    /// <summary>Decodes a PNG or JPEG file; null when the file is missing or not an image.</summary>
    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true,
        bool generateMipmaps = true, bool linearColorSpace = false)
    {
        if (string.IsNullOrEmpty(imagePath)) throw new ArgumentException("Parameter 'imagePath' is null or empty!");
        if (!File.Exists(imagePath))
        {
            Debug.LogWarning("[NativeGallery] no file at " + imagePath);
            return null;
        }
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, generateMipmaps, linearColorSpace);
        if (!texture.LoadImage(File.ReadAllBytes(imagePath), markTextureNonReadable))
        {
            UnityEngine.Object.DestroyImmediate(texture);
            Debug.LogWarning("[NativeGallery] could not decode " + imagePath);
            return null;
        }
        texture.name = Path.GetFileNameWithoutExtension(imagePath);
        if (maxSize > 0 && Math.Max(texture.width, texture.height) > maxSize)
        {
            var smaller = Shrink(texture, maxSize, generateMipmaps, linearColorSpace);
            UnityEngine.Object.DestroyImmediate(texture);
            texture = smaller;
        }
        return texture;
    }

    /// <summary>A copy whose longer side is maxSize, each pixel the average of the source pixels it covers.</summary>
    static Texture2D Shrink(Texture2D source, int maxSize, bool mipmaps, bool linear)
    {
        int sw = source.width, sh = source.height;
        float scale = (float)maxSize / Math.Max(sw, sh);
        int w = Math.Max(1, (int)Math.Round(sw * scale)), h = Math.Max(1, (int)Math.Round(sh * scale));
        Color32[] from = source.GetPixels32();
        var to = new Color32[w * h];
        for (int y = 0; y < h; y++)
        {
            int y0 = y * sh / h, y1 = Math.Max(y0 + 1, (y + 1) * sh / h);
            for (int x = 0; x < w; x++)
            {
                int x0 = x * sw / w, x1 = Math.Max(x0 + 1, (x + 1) * sw / w);
                int r = 0, g = 0, b = 0, a = 0, n = 0;
                for (int sy = y0; sy < y1; sy++)
                {
                    for (int sx = x0; sx < x1; sx++)
                    {
                        var c = from[sy * sw + sx];
                        r += c.r; g += c.g; b += c.b; a += c.a; n++;
                    }
                }
                to[y * w + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
            }
        }
        var result = new Texture2D(w, h, TextureFormat.RGBA32, mipmaps, linear);
        result.SetPixels32(to);
        result.Apply();
        result.name = source.name;
        return result;
    }

    /// <summary>The picked image, shrunk and saved to the temporary cache when it is larger than maxSize.</summary>
    static string Downscaled(string path, int maxSize)
    {
        var original = LoadImageAtPath(path, -1, false, false, false);
        if (original == null) return null;
        try
        {
            if (Math.Max(original.width, original.height) <= maxSize) return path;
            var smaller = Shrink(original, maxSize, false, false);
            string scaled = Path.Combine(Application.temporaryCachePath, "gallery_pick_" + Path.GetFileNameWithoutExtension(path) + ".png");
            File.WriteAllBytes(scaled, smaller.EncodeToPNG());
            UnityEngine.Object.DestroyImmediate(smaller);
            return scaled;
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(original);
        }
    }

    static bool MatchesMime(string path, string mime)
    {
        if (string.IsNullOrEmpty(mime) || mime == "*/*") return true;
        string ext = Path.GetExtension(path).ToLowerInvariant();
        string type;
        switch (ext)
        {
            case ".png": type = "image/png"; break;
            case ".jpg": case ".jpeg": type = "image/jpeg"; break;
            case ".gif": type = "image/gif"; break;
            case ".bmp": type = "image/bmp"; break;
            case ".webp": type = "image/webp"; break;
            default: type = "application/octet-stream"; break;
        }
        if (mime.EndsWith("/*", StringComparison.Ordinal)) return type.StartsWith(mime.Substring(0, mime.Length - 1), StringComparison.Ordinal);
        return string.Equals(type, mime, StringComparison.OrdinalIgnoreCase);
    }

    internal static void ResetStandIn()
    {
        PickedImagePath = null;
    }
}
