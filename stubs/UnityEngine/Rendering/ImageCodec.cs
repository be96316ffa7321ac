// Engine stand-in for Unity's image encoders and decoders (Texture2D.EncodeToPNG/EncodeToJPG/LoadImage):
// a PNG writer and reader (zlib via System.IO.Compression) and a baseline JPEG writer and reader
// (Huffman tables built per image). Pixel rows are bottom-first as in Unity; files are top-first.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class ImageCodec
    {
        // Common ---------------------------------------------------------------------------------

        internal static bool IsPng(byte[] data)
        {
            return data != null && data.Length >= 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47
                && data[4] == 0x0D && data[5] == 0x0A && data[6] == 0x1A && data[7] == 0x0A;
        }

        static bool IsJpeg(byte[] data) { return data != null && data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8; }

        /// <summary>Decodes PNG or baseline JPEG bytes to bottom-first pixels, or null.</summary>
        internal static Color32[] Decode(byte[] data, out int width, out int height)
        {
            width = height = 0;
            try
            {
                if (IsPng(data)) return DecodePng(data, out width, out height);
                if (IsJpeg(data)) return DecodeJpeg(data, out width, out height);
            }
            catch (Exception e)
            {
                // Bytes from outside: anything broken in them means "not an image".
                Debug.LogWarning("LoadImage: broken image data (" + e.Message + ")");
            }
            width = height = 0;
            return null;
        }

        // PNG ------------------------------------------------------------------------------------

        static uint[] crcTable;

        static uint Crc(byte[] buf, int offset, int count)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                crcTable = t;
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = 0; i < count; i++) crc = crcTable[(crc ^ buf[offset + i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        static void WriteBigEndian(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        static void WriteChunk(Stream s, string type, byte[] body)
        {
            WriteBigEndian(s, (uint)body.Length);
            var typed = new byte[4 + body.Length];
            for (int i = 0; i < 4; i++) typed[i] = (byte)type[i];
            Buffer.BlockCopy(body, 0, typed, 4, body.Length);
            s.Write(typed, 0, typed.Length);
            WriteBigEndian(s, Crc(typed, 0, typed.Length));
        }

        internal static byte[] EncodePng(Color32[] pixels, int width, int height, bool alpha)
        {
            int bpp = alpha ? 4 : 3;
            var raw = new byte[(width * bpp + 1) * height];
            int o = 0;
            for (int row = 0; row < height; row++)
            {
                raw[o++] = 0; // filter: none
                int y = height - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b;
                    if (alpha) raw[o++] = c.a;
                }
            }
            byte[] compressed;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
                compressed = ms.ToArray();
            }
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                var ihdr = new byte[13];
                ihdr[0] = (byte)(width >> 24); ihdr[1] = (byte)(width >> 16); ihdr[2] = (byte)(width >> 8); ihdr[3] = (byte)width;
                ihdr[4] = (byte)(height >> 24); ihdr[5] = (byte)(height >> 16); ihdr[6] = (byte)(height >> 8); ihdr[7] = (byte)height;
                ihdr[8] = 8;                      // bit depth
                ihdr[9] = (byte)(alpha ? 6 : 2);  // colour type: RGBA or RGB
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        static int ReadBigEndian(byte[] d, int o) { return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]; }

        static Color32[] DecodePng(byte[] data, out int width, out int height)
        {
            width = height = 0;
            int bitDepth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int len = ReadBigEndian(data, pos);
                string type = "" + (char)data[pos + 4] + (char)data[pos + 5] + (char)data[pos + 6] + (char)data[pos + 7];
                int body = pos + 8;
                if (len < 0 || body + len > data.Length) throw new InvalidDataException("PNG chunk runs past the end");
                if (type == "IHDR")
                {
                    width = ReadBigEndian(data, body);
                    height = ReadBigEndian(data, body + 4);
                    bitDepth = data[body + 8];
                    colorType = data[body + 9];
                    interlace = data[body + 12];
                }
                else if (type == "PLTE") { palette = new byte[len]; Buffer.BlockCopy(data, body, palette, 0, len); }
                else if (type == "tRNS") { trns = new byte[len]; Buffer.BlockCopy(data, body, trns, 0, len); }
                else if (type == "IDAT") idat.Write(data, body, len);
                else if (type == "IEND") break;
                pos = body + len + 4;
            }
            if (width <= 0 || height <= 0) throw new InvalidDataException("PNG without a size");
            int channels;
            switch (colorType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: throw new InvalidDataException("PNG colour type " + colorType);
            }
            byte[] raw;
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            using (var outMs = new MemoryStream())
            {
                z.CopyTo(outMs);
                raw = outMs.ToArray();
            }
            var result = new Color32[width * height];
            int bitsPerPixel = channels * bitDepth;
            int bytesPerPixel = Math.Max(1, bitsPerPixel / 8);
            int offset = 0;
            int[][] passes = interlace == 1
                ? new[] { new[] { 0, 0, 8, 8 }, new[] { 4, 0, 8, 8 }, new[] { 0, 4, 4, 8 }, new[] { 2, 0, 4, 4 }, new[] { 0, 2, 2, 4 }, new[] { 1, 0, 2, 2 }, new[] { 0, 1, 1, 2 } }
                : new[] { new[] { 0, 0, 1, 1 } };
            foreach (var p in passes)
            {
                int x0 = p[0], y0 = p[1], dx = p[2], dy = p[3];
                int pw = (width - x0 + dx - 1) / dx, ph = (height - y0 + dy - 1) / dy;
                if (pw <= 0 || ph <= 0) continue;
                int stride = (pw * bitsPerPixel + 7) / 8;
                var prev = new byte[stride];
                var line = new byte[stride];
                for (int r = 0; r < ph; r++)
                {
                    int filter = raw[offset++];
                    Buffer.BlockCopy(raw, offset, line, 0, stride);
                    offset += stride;
                    Unfilter(filter, line, prev, bytesPerPixel);
                    for (int i = 0; i < pw; i++)
                    {
                        int x = x0 + i * dx, y = y0 + r * dy;
                        result[(height - 1 - y) * width + x] = PngPixel(line, i, colorType, bitDepth, channels, palette, trns);
                    }
                    var t = prev; prev = line; line = t;
                }
            }
            return result;
        }

        static void Unfilter(int filter, byte[] line, byte[] prev, int bpp)
        {
            for (int i = 0; i < line.Length; i++)
            {
                int a = i >= bpp ? line[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                int add;
                switch (filter)
                {
                    case 0: add = 0; break;
                    case 1: add = a; break;
                    case 2: add = b; break;
                    case 3: add = (a + b) >> 1; break;
                    case 4:
                        int pp = a + b - c, pa = Math.Abs(pp - a), pb = Math.Abs(pp - b), pc = Math.Abs(pp - c);
                        add = pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                        break;
                    default: throw new InvalidDataException("PNG filter " + filter);
                }
                line[i] = (byte)(line[i] + add);
            }
        }

        static int Sample(byte[] line, int index, int bitDepth)
        {
            switch (bitDepth)
            {
                case 8: return line[index];
                case 16: return line[index * 2];
                default:
                    int bit = index * bitDepth;
                    int shift = 8 - bitDepth - (bit & 7);
                    return (line[bit >> 3] >> shift) & ((1 << bitDepth) - 1);
            }
        }

        static Color32 PngPixel(byte[] line, int i, int colorType, int bitDepth, int channels, byte[] palette, byte[] trns)
        {
            int s = i * channels;
            switch (colorType)
            {
                case 0:
                    {
                        int raw = Sample(line, s, bitDepth);
                        byte g = (byte)(bitDepth >= 8 ? raw : raw * 255 / ((1 << bitDepth) - 1));
                        byte a = 255;
                        if (trns != null && trns.Length >= 2 && bitDepth < 16 && ((trns[0] << 8) | trns[1]) == raw) a = 0;
                        return new Color32(g, g, g, a);
                    }
                case 2:
                    return new Color32((byte)Sample(line, s, bitDepth), (byte)Sample(line, s + 1, bitDepth), (byte)Sample(line, s + 2, bitDepth), 255);
                case 3:
                    {
                        int idx = Sample(line, s, bitDepth);
                        if (palette == null || idx * 3 + 2 >= palette.Length) return new Color32(0, 0, 0, 255);
                        byte a = trns != null && idx < trns.Length ? trns[idx] : (byte)255;
                        return new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], a);
                    }
                case 4:
                    {
                        byte g = (byte)Sample(line, s, bitDepth);
                        return new Color32(g, g, g, (byte)Sample(line, s + 1, bitDepth));
                    }
                default:
                    return new Color32((byte)Sample(line, s, bitDepth), (byte)Sample(line, s + 1, bitDepth), (byte)Sample(line, s + 2, bitDepth), (byte)Sample(line, s + 3, bitDepth));
            }
        }

        // JPEG: shared tables ------------------------------------------------------------------

        static int[] zigzag;

        // zigzag[k] = the row-major index (row*8+col) of the k-th coefficient in zigzag order.
        static int[] ZigZag
        {
            get
            {
                if (zigzag != null) return zigzag;
                var z = new int[64];
                int k = 0;
                for (int s = 0; s < 15; s++)
                {
                    int lo = Math.Max(0, s - 7), hi = Math.Min(7, s);
                    if ((s & 1) == 0) for (int r = hi; r >= lo; r--) z[k++] = r * 8 + (s - r);
                    else for (int r = lo; r <= hi; r++) z[k++] = r * 8 + (s - r);
                }
                zigzag = z;
                return z;
            }
        }

        static float[] cosTable;

        // [u * 8 + x] = cos((2x+1) u pi / 16) scaled by C(u)/2, used by both the forward and the inverse transform.
        static float[] Cos
        {
            get
            {
                if (cosTable != null) return cosTable;
                var t = new float[64];
                for (int u = 0; u < 8; u++)
                    for (int x = 0; x < 8; x++)
                        t[u * 8 + x] = (float)((u == 0 ? Math.Sqrt(0.5) : 1.0) * 0.5 * Math.Cos((2 * x + 1) * u * Math.PI / 16));
                cosTable = t;
                return t;
            }
        }

        static readonly int[] BaseLuma =
        {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55,
            14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92,
            49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
        };

        static readonly int[] BaseChroma =
        {
            17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99,
            24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99
        };

        static int[] ScaledTable(int[] baseTable, int quality)
        {
            quality = Math.Max(1, Math.Min(100, quality));
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            var t = new int[64];
            for (int i = 0; i < 64; i++) t[i] = Math.Max(1, Math.Min(255, (baseTable[i] * scale + 50) / 100));
            return t;
        }

        static int Category(int v)
        {
            v = Math.Abs(v);
            int n = 0;
            while (v > 0) { n++; v >>= 1; }
            return n;
        }

        // JPEG writer ----------------------------------------------------------------------------

        sealed class BitWriter
        {
            readonly MemoryStream output;
            int buffer, count;

            public BitWriter(MemoryStream output) { this.output = output; }

            public void Write(int code, int length)
            {
                for (int i = length - 1; i >= 0; i--)
                {
                    buffer = (buffer << 1) | ((code >> i) & 1);
                    if (++count == 8)
                    {
                        output.WriteByte((byte)buffer);
                        if (buffer == 0xFF) output.WriteByte(0);
                        buffer = 0; count = 0;
                    }
                }
            }

            public void Flush() { while (count != 0) Write(1, 1); }
        }

        // Code lengths (at most 16) from symbol counts, as JPEG Annex K.2 builds them.
        static byte[] CodeLengths(int[] freq)
        {
            var f = new long[257];
            for (int i = 0; i < 256; i++) f[i] = freq[i];
            f[256] = 1; // reserved so that no real code is all ones
            var size = new int[257];
            var others = new int[257];
            for (int i = 0; i < 257; i++) others[i] = -1;
            while (true)
            {
                int c1 = -1, c2 = -1;
                for (int i = 0; i < 257; i++)
                {
                    if (f[i] == 0) continue;
                    if (c1 < 0 || f[i] < f[c1] || (f[i] == f[c1] && i > c1)) { c2 = c1; c1 = i; }
                    else if (c2 < 0 || f[i] < f[c2] || (f[i] == f[c2] && i > c2)) c2 = i;
                }
                if (c2 < 0) break;
                f[c1] += f[c2];
                f[c2] = 0;
                size[c1]++;
                while (others[c1] >= 0) { c1 = others[c1]; size[c1]++; }
                others[c1] = c2;
                size[c2]++;
                while (others[c2] >= 0) { c2 = others[c2]; size[c2]++; }
            }
            var bits = new int[260];
            for (int i = 0; i < 257; i++) if (size[i] > 0) bits[size[i]]++;
            for (int i = 259; i > 16; i--)
            {
                while (bits[i] > 0)
                {
                    int j = i - 2;
                    while (bits[j] == 0) j--;
                    bits[i] -= 2;
                    bits[i - 1]++;
                    bits[j + 1] += 2;
                    bits[j]--;
                }
            }
            int last = 16;
            while (bits[last] == 0) last--;
            bits[last]--; // drop the reserved symbol
            // Hand out lengths: the most frequent symbols get the shortest codes.
            var order = new List<int>();
            for (int i = 0; i < 256; i++) if (freq[i] > 0) order.Add(i);
            order.Sort((a, b) => freq[b] != freq[a] ? freq[b].CompareTo(freq[a]) : a.CompareTo(b));
            var lengths = new byte[256];
            int k = 0;
            for (int len = 1; len <= 16; len++)
                for (int n = 0; n < bits[len] && k < order.Count; n++) lengths[order[k++]] = (byte)len;
            return lengths;
        }

        sealed class HuffmanCode
        {
            public readonly int[] code = new int[256];
            public readonly byte[] length;
            public readonly byte[] bits = new byte[16];
            public readonly List<byte> values = new List<byte>();

            public HuffmanCode(int[] freq)
            {
                bool any = false;
                foreach (var n in freq) if (n > 0) { any = true; break; }
                if (!any) freq[0] = 1;
                length = CodeLengths(freq);
                int c = 0;
                for (int len = 1; len <= 16; len++)
                {
                    for (int s = 0; s < 256; s++)
                    {
                        if (length[s] != len) continue;
                        code[s] = c++;
                        bits[len - 1]++;
                        values.Add((byte)s);
                    }
                    c <<= 1;
                }
            }
        }

        static void Marker(MemoryStream s, int marker, byte[] body)
        {
            s.WriteByte(0xFF); s.WriteByte((byte)marker);
            if (body == null) return;
            int len = body.Length + 2;
            s.WriteByte((byte)(len >> 8)); s.WriteByte((byte)len);
            s.Write(body, 0, body.Length);
        }

        internal static byte[] EncodeJpeg(Color32[] pixels, int width, int height, int quality)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Cannot encode an empty texture");
            var zz = ZigZag;
            var quant = new[] { ScaledTable(BaseLuma, quality), ScaledTable(BaseChroma, quality) };
            int bw = (width + 7) / 8, bh = (height + 7) / 8;
            // Quantized blocks in zigzag order, component-interleaved per 8x8 MCU.
            var blocks = new int[bw * bh * 3][];
            var plane = new float[3][];
            for (int c = 0; c < 3; c++) plane[c] = new float[64];
            int bi = 0;
            for (int by = 0; by < bh; by++)
                for (int bx = 0; bx < bw; bx++)
                {
                    for (int y = 0; y < 8; y++)
                        for (int x = 0; x < 8; x++)
                        {
                            int px = Math.Min(width - 1, bx * 8 + x);
                            int rowFromTop = Math.Min(height - 1, by * 8 + y);
                            var p = pixels[(height - 1 - rowFromTop) * width + px];
                            float r = p.r, g = p.g, b = p.b;
                            plane[0][y * 8 + x] = 0.299f * r + 0.587f * g + 0.114f * b - 128f;
                            plane[1][y * 8 + x] = -0.168736f * r - 0.331264f * g + 0.5f * b;
                            plane[2][y * 8 + x] = 0.5f * r - 0.418688f * g - 0.081312f * b;
                        }
                    for (int c = 0; c < 3; c++) blocks[bi++] = ForwardBlock(plane[c], quant[c == 0 ? 0 : 1], zz);
                }
            // Symbol statistics for the four tables.
            var dcFreq = new[] { new int[256], new int[256] };
            var acFreq = new[] { new int[256], new int[256] };
            Walk(blocks, (t, dc, sym) => { if (dc) dcFreq[t][sym]++; else acFreq[t][sym]++; }, null);
            var dcCode = new[] { new HuffmanCode(dcFreq[0]), new HuffmanCode(dcFreq[1]) };
            var acCode = new[] { new HuffmanCode(acFreq[0]), new HuffmanCode(acFreq[1]) };

            using (var s = new MemoryStream())
            {
                Marker(s, 0xD8, null);
                Marker(s, 0xE0, new byte[] { 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
                for (int t = 0; t < 2; t++)
                {
                    var body = new byte[65];
                    body[0] = (byte)t;
                    for (int k = 0; k < 64; k++) body[1 + k] = (byte)quant[t][zz[k]];
                    Marker(s, 0xDB, body);
                }
                Marker(s, 0xC0, new byte[]
                {
                    8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3,
                    1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1
                });
                for (int t = 0; t < 2; t++)
                {
                    WriteDht(s, t, dcCode[t]);
                    WriteDht(s, 0x10 | t, acCode[t]);
                }
                Marker(s, 0xDA, new byte[] { 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 });
                var writer = new BitWriter(s);
                Walk(blocks, null, (t, dc, sym, extra, extraLen) =>
                {
                    var h = dc ? dcCode[t] : acCode[t];
                    writer.Write(h.code[sym], h.length[sym]);
                    if (extraLen > 0) writer.Write(extra, extraLen);
                });
                writer.Flush();
                Marker(s, 0xD9, null);
                return s.ToArray();
            }
        }

        static void WriteDht(MemoryStream s, int classAndId, HuffmanCode h)
        {
            var body = new byte[17 + h.values.Count];
            body[0] = (byte)classAndId;
            Buffer.BlockCopy(h.bits, 0, body, 1, 16);
            for (int i = 0; i < h.values.Count; i++) body[17 + i] = h.values[i];
            Marker(s, 0xC4, body);
        }

        static int[] ForwardBlock(float[] block, int[] quant, int[] zz)
        {
            var cos = Cos;
            var tmp = new float[64];
            for (int y = 0; y < 8; y++)
                for (int u = 0; u < 8; u++)
                {
                    float sum = 0f;
                    for (int x = 0; x < 8; x++) sum += block[y * 8 + x] * cos[u * 8 + x];
                    tmp[y * 8 + u] = sum;
                }
            var ordered = new int[64];
            for (int k = 0; k < 64; k++)
            {
                int idx = zz[k], v = idx >> 3, u = idx & 7;
                float sum = 0f;
                for (int y = 0; y < 8; y++) sum += tmp[y * 8 + u] * cos[v * 8 + y];
                ordered[k] = (int)Math.Round(sum / quant[idx]);
            }
            return ordered;
        }

        // Runs over the blocks' entropy symbols: count(table, isDc, symbol) and/or emit(..., extra bits).
        static void Walk(int[][] blocks, Action<int, bool, int> count, Action<int, bool, int, int, int> emit)
        {
            var lastDc = new int[3];
            for (int i = 0; i < blocks.Length; i++)
            {
                int comp = i % 3, table = comp == 0 ? 0 : 1;
                var b = blocks[i];
                int diff = b[0] - lastDc[comp];
                lastDc[comp] = b[0];
                int cat = Category(diff);
                count?.Invoke(table, true, cat);
                emit?.Invoke(table, true, cat, diff < 0 ? diff + (1 << cat) - 1 : diff, cat);
                int run = 0;
                for (int k = 1; k < 64; k++)
                {
                    int v = b[k];
                    if (v == 0) { run++; continue; }
                    while (run > 15)
                    {
                        count?.Invoke(table, false, 0xF0);
                        emit?.Invoke(table, false, 0xF0, 0, 0);
                        run -= 16;
                    }
                    int size = Category(v);
                    int sym = (run << 4) | size;
                    count?.Invoke(table, false, sym);
                    emit?.Invoke(table, false, sym, v < 0 ? v + (1 << size) - 1 : v, size);
                    run = 0;
                }
                if (run > 0)
                {
                    count?.Invoke(table, false, 0x00);
                    emit?.Invoke(table, false, 0x00, 0, 0);
                }
            }
        }

        // JPEG reader (baseline and extended sequential Huffman) -------------------------------

        sealed class HuffmanTable
        {
            public readonly int[] maxCode = new int[18];
            public readonly int[] valPtr = new int[17];
            public readonly int[] minCode = new int[17];
            public byte[] values;

            public HuffmanTable(byte[] bits, byte[] vals)
            {
                values = vals;
                int code = 0, k = 0;
                for (int len = 1; len <= 16; len++)
                {
                    valPtr[len] = k;
                    minCode[len] = code;
                    code += bits[len - 1];
                    k += bits[len - 1];
                    maxCode[len] = bits[len - 1] > 0 ? code - 1 : -1;
                    code <<= 1;
                }
                maxCode[17] = int.MaxValue;
            }
        }

        sealed class BitReader
        {
            readonly byte[] data;
            int pos, buffer, count;

            public BitReader(byte[] data, int pos) { this.data = data; this.pos = pos; }

            public int Position { get { return pos; } }

            public int Bit()
            {
                if (count == 0)
                {
                    int b = 0;
                    if (pos < data.Length)
                    {
                        b = data[pos];
                        if (b == 0xFF)
                        {
                            int next = pos + 1 < data.Length ? data[pos + 1] : 0;
                            if (next == 0) pos += 2;
                            else b = 0; // a marker: feed zeros, stay put
                        }
                        else pos++;
                    }
                    buffer = b; count = 8;
                }
                count--;
                return (buffer >> count) & 1;
            }

            public int Bits(int n)
            {
                int v = 0;
                for (int i = 0; i < n; i++) v = (v << 1) | Bit();
                return v;
            }

            public int Decode(HuffmanTable h)
            {
                int code = Bit();
                int len = 1;
                while (len <= 16 && code > h.maxCode[len]) { code = (code << 1) | Bit(); len++; }
                if (len > 16) throw new InvalidDataException("JPEG: bad Huffman code");
                return h.values[h.valPtr[len] + code - h.minCode[len]];
            }

            // Skips to after the next RSTn marker.
            public void Restart()
            {
                count = 0;
                while (pos + 1 < data.Length && !(data[pos] == 0xFF && data[pos + 1] >= 0xD0 && data[pos + 1] <= 0xD7)) pos++;
                pos += 2;
            }
        }

        static int Extend(int v, int t) { return t == 0 ? 0 : v < (1 << (t - 1)) ? v - (1 << t) + 1 : v; }

        sealed class Component
        {
            public int id, h, v, tq, td, ta, pred;
            public int blocksW, blocksH;
            public byte[] samples; // blocksW*8 x blocksH*8, top-first
        }

        static Color32[] DecodeJpeg(byte[] data, out int width, out int height)
        {
            width = height = 0;
            var quant = new int[4][];
            var dc = new HuffmanTable[4];
            var ac = new HuffmanTable[4];
            var comps = new List<Component>();
            int restartInterval = 0, hMax = 1, vMax = 1;
            bool adobeTransformOff = false, haveFrame = false;
            int pos = 2;
            var zz = ZigZag;
            while (pos + 4 <= data.Length)
            {
                if (data[pos] != 0xFF) { pos++; continue; }
                int marker = data[pos + 1];
                if (marker == 0xFF) { pos++; continue; }
                if (marker == 0xD9) break;
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { pos += 2; continue; }
                int len = (data[pos + 2] << 8) | data[pos + 3];
                int body = pos + 4, end = pos + 2 + len;
                if (end > data.Length) throw new InvalidDataException("JPEG segment runs past the end");
                switch (marker)
                {
                    case 0xDB:
                        for (int p = body; p < end;)
                        {
                            int pq = data[p] >> 4, tq = data[p] & 15;
                            p++;
                            var t = new int[64];
                            for (int k = 0; k < 64; k++)
                            {
                                t[zz[k]] = pq == 0 ? data[p] : (data[p] << 8) | data[p + 1];
                                p += pq == 0 ? 1 : 2;
                            }
                            quant[tq & 3] = t;
                        }
                        break;
                    case 0xC4:
                        for (int p = body; p < end;)
                        {
                            int tc = data[p] >> 4, th = data[p] & 15;
                            var bits = new byte[16];
                            Buffer.BlockCopy(data, p + 1, bits, 0, 16);
                            int total = 0;
                            foreach (var b in bits) total += b;
                            var vals = new byte[total];
                            Buffer.BlockCopy(data, p + 17, vals, 0, total);
                            var table = new HuffmanTable(bits, vals);
                            if (tc == 0) dc[th & 3] = table; else ac[th & 3] = table;
                            p += 17 + total;
                        }
                        break;
                    case 0xC0:
                    case 0xC1:
                        if (data[body] != 8) throw new InvalidDataException("JPEG: only 8-bit samples");
                        height = (data[body + 1] << 8) | data[body + 2];
                        width = (data[body + 3] << 8) | data[body + 4];
                        int n = data[body + 5];
                        for (int i = 0; i < n; i++)
                        {
                            int o = body + 6 + i * 3;
                            var c = new Component { id = data[o], h = data[o + 1] >> 4, v = data[o + 1] & 15, tq = data[o + 2] };
                            hMax = Math.Max(hMax, c.h); vMax = Math.Max(vMax, c.v);
                            comps.Add(c);
                        }
                        haveFrame = true;
                        break;
                    case 0xC2:
                    case 0xC3:
                    case 0xC5:
                    case 0xC6:
                    case 0xC7:
                    case 0xC9:
                    case 0xCA:
                    case 0xCB:
                    case 0xCD:
                    case 0xCE:
                    case 0xCF:
                        // Progressive, lossless and arithmetic-coded JPEGs are refused here, and
                        // the throw reaches Decode, which logs a warning and returns null. Unity's
                        // LoadImage does decode progressive JPEGs.
                        throw new InvalidDataException("JPEG: only baseline (sequential Huffman) images are read");
                    case 0xDD:
                        restartInterval = (data[body] << 8) | data[body + 1];
                        break;
                    case 0xEE:
                        if (len >= 12 && data[body] == 'A' && data[body + 1] == 'd') adobeTransformOff = data[body + 11] == 0;
                        break;
                    case 0xDA:
                        if (!haveFrame) throw new InvalidDataException("JPEG: scan before frame");
                        end = DecodeScan(data, body, comps, quant, dc, ac, restartInterval, hMax, vMax, width, height);
                        pos = end;
                        continue;
                }
                pos = end;
            }
            if (!haveFrame || width <= 0 || height <= 0) throw new InvalidDataException("JPEG without a frame");
            var result = new Color32[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c;
                    if (comps.Count == 1)
                    {
                        byte g = SampleAt(comps[0], x, y, hMax, vMax);
                        c = new Color32(g, g, g, 255);
                    }
                    else if (comps.Count >= 3)
                    {
                        float Y = SampleAt(comps[0], x, y, hMax, vMax), cb = SampleAt(comps[1], x, y, hMax, vMax), cr = SampleAt(comps[2], x, y, hMax, vMax);
                        if (adobeTransformOff) c = new Color32((byte)Y, (byte)cb, (byte)cr, 255);
                        else
                        {
                            cb -= 128f; cr -= 128f;
                            c = new Color32(Clamp(Y + 1.402f * cr), Clamp(Y - 0.344136f * cb - 0.714136f * cr), Clamp(Y + 1.772f * cb), 255);
                        }
                    }
                    else throw new InvalidDataException("JPEG: unsupported component count");
                    result[(height - 1 - y) * width + x] = c;
                }
            return result;
        }

        static byte Clamp(float v) { return (byte)(v < 0f ? 0 : v > 255f ? 255 : (int)(v + 0.5f)); }

        static byte SampleAt(Component c, int x, int y, int hMax, int vMax)
        {
            int sx = x * c.h / hMax, sy = y * c.v / vMax;
            int stride = c.blocksW * 8;
            if (c.samples == null) return 128;
            return c.samples[sy * stride + sx];
        }

        static int DecodeScan(byte[] data, int body, List<Component> comps, int[][] quant, HuffmanTable[] dc, HuffmanTable[] ac,
                              int restartInterval, int hMax, int vMax, int width, int height)
        {
            int ns = data[body];
            var scan = new List<Component>();
            for (int i = 0; i < ns; i++)
            {
                int cid = data[body + 1 + i * 2], tables = data[body + 2 + i * 2];
                var c = comps.Find(x => x.id == cid);
                if (c == null) throw new InvalidDataException("JPEG: scan names an unknown component");
                c.td = tables >> 4; c.ta = tables & 15; c.pred = 0;
                scan.Add(c);
            }
            int segLen = (data[body - 2] << 8) | data[body - 1];
            int start = body - 2 + segLen;
            int mcusX = (width + 8 * hMax - 1) / (8 * hMax), mcusY = (height + 8 * vMax - 1) / (8 * vMax);
            foreach (var c in comps)
            {
                c.blocksW = mcusX * c.h; c.blocksH = mcusY * c.v;
                if (c.samples == null) c.samples = new byte[c.blocksW * 8 * c.blocksH * 8];
            }
            var reader = new BitReader(data, start);
            var coef = new int[64];
            var zz = ZigZag;
            bool single = scan.Count == 1;
            int total = single
                ? ((int)Math.Ceiling(Math.Ceiling(width * scan[0].h / (double)hMax) / 8)) * ((int)Math.Ceiling(Math.Ceiling(height * scan[0].v / (double)vMax) / 8))
                : mcusX * mcusY;
            int singleW = single ? (int)Math.Ceiling(Math.Ceiling(width * scan[0].h / (double)hMax) / 8) : 0;
            for (int m = 0; m < total; m++)
            {
                if (restartInterval > 0 && m > 0 && m % restartInterval == 0)
                {
                    reader.Restart();
                    foreach (var c in scan) c.pred = 0;
                }
                if (single)
                {
                    var c = scan[0];
                    DecodeBlock(reader, c, quant, dc, ac, coef, zz);
                    StoreBlock(c, coef, m % singleW, m / singleW);
                }
                else
                {
                    int mx = m % mcusX, my = m / mcusX;
                    foreach (var c in scan)
                        for (int v = 0; v < c.v; v++)
                            for (int h = 0; h < c.h; h++)
                            {
                                DecodeBlock(reader, c, quant, dc, ac, coef, zz);
                                StoreBlock(c, coef, mx * c.h + h, my * c.v + v);
                            }
                }
            }
            // Continue after the entropy-coded data: find the next marker that is not RSTn or stuffing.
            int p = reader.Position;
            while (p + 1 < data.Length && !(data[p] == 0xFF && data[p + 1] != 0 && !(data[p + 1] >= 0xD0 && data[p + 1] <= 0xD7))) p++;
            return p;
        }

        static void DecodeBlock(BitReader r, Component c, int[][] quant, HuffmanTable[] dc, HuffmanTable[] ac, int[] coef, int[] zz)
        {
            Array.Clear(coef, 0, 64);
            var q = quant[c.tq & 3] ?? throw new InvalidDataException("JPEG: missing quantization table");
            var dcTable = dc[c.td & 3] ?? throw new InvalidDataException("JPEG: missing DC table");
            var acTable = ac[c.ta & 3] ?? throw new InvalidDataException("JPEG: missing AC table");
            int t = r.Decode(dcTable);
            c.pred += Extend(r.Bits(t), t);
            coef[0] = c.pred * q[0];
            for (int k = 1; k < 64;)
            {
                int rs = r.Decode(acTable);
                int run = rs >> 4, size = rs & 15;
                if (size == 0)
                {
                    if (run == 15) { k += 16; continue; }
                    break;
                }
                k += run;
                if (k > 63) break;
                int idx = zz[k];
                coef[idx] = Extend(r.Bits(size), size) * q[idx];
                k++;
            }
        }

        static void StoreBlock(Component c, int[] coef, int bx, int by)
        {
            if (bx >= c.blocksW || by >= c.blocksH) return;
            var cos = Cos;
            var tmp = new float[64];
            for (int v = 0; v < 8; v++)
            {
                bool empty = true;
                for (int u = 0; u < 8; u++) if (coef[v * 8 + u] != 0) { empty = false; break; }
                if (empty) continue;
                for (int x = 0; x < 8; x++)
                {
                    float sum = 0f;
                    for (int u = 0; u < 8; u++) sum += coef[v * 8 + u] * cos[u * 8 + x];
                    tmp[v * 8 + x] = sum;
                }
            }
            int stride = c.blocksW * 8;
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 8; x++)
                {
                    float sum = 0f;
                    for (int v = 0; v < 8; v++) sum += tmp[v * 8 + x] * cos[v * 8 + y];
                    c.samples[(by * 8 + y) * stride + bx * 8 + x] = Clamp(sum + 128f);
                }
        }
    }
}
