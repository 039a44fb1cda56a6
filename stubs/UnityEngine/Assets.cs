// Stand-in for Unity's engine (UnityEngine): textures (blank PNGs), sprites, text assets, Resources, WWW, camera, particles, canvas.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine;

public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

public class Texture2D : Object
{
    public int width { get; private set; }
    public int height { get; private set; }
    public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true)
    {
        this.width = width; this.height = height; name = "";
    }
    /// <summary>Nothing is rendered here: the pixels stay blank. Outside the end of the frame there is no frame buffer to read, as in Unity.</summary>
    public void ReadPixels(Rect source, int destX, int destY)
    {
        if (!EngineHost.inEndOfFrame) Debug.LogError("ReadPixels was called outside the drawing frame: the frame buffer can't be read");
    }
    public void Apply() { }
    /// <summary>Takes the size of a PNG image; false for anything else.</summary>
    public bool LoadImage(byte[] data)
    {
        if (data == null || data.Length < 24 || data[0] != 137 || data[1] != 'P') return false;
        width = BE(data, 16); height = BE(data, 20);
        return true;
    }
    /// <summary>A valid all-black PNG of this size.</summary>
    public byte[] EncodeToPNG() => Png(width, height);

    static int BE(byte[] b, int o) => b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3];
    static void BE(Stream s, int v) { for (int sh = 24; sh >= 0; sh -= 8) s.WriteByte((byte)(v >> sh)); }

    internal static byte[] Png(int w, int h)
    {
        w = Math.Max(1, w); h = Math.Max(1, h);
        MemoryStream png = new();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        MemoryStream head = new(), raw = new MemoryStream();
        BE(head, w); BE(head, h);
        head.Write(new byte[] { 8, 2, 0, 0, 0 });
        Chunk(png, "IHDR", head.ToArray());
        using (ZLibStream z = new(raw, CompressionLevel.Optimal, true))
            for (int y = 0; y < h; y++) z.Write(new byte[1 + w * 3]);
        Chunk(png, "IDAT", raw.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        byte[] all = new byte[4 + data.Length];
        Encoding.ASCII.GetBytes(type).CopyTo(all, 0);
        data.CopyTo(all, 4);
        uint crc = 0xFFFFFFFF;
        foreach (byte b in all)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        BE(s, data.Length);
        s.Write(all);
        BE(s, (int)~crc);
    }
}

public class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture.name };
}

public class TextAsset : Object
{
    public TextAsset(string text = "") { this.text = text; name = ""; }
    public string text { get; }
}

public static class Resources
{
    public static Object Load(string path) => Load<Object>(path);
    /// <summary>An AudioClip named after the file when Resources/&lt;path&gt;.wav is next to the program; else null.</summary>
    public static T Load<T>(string path) where T : Object
    {
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav");
        return File.Exists(file) ? new AudioClip(Path.GetFileName(path), AudioClip.WavLength(file)) as T : null;
    }
}

public static class ScreenCapture
{
    /// <summary>At the end of the frame, writes a blank PNG of the screen's size under persistentDataPath.</summary>
    public static void CaptureScreenshot(string filename)
    {
        string path = Path.Combine(Application.persistentDataPath, filename);
        int w = Screen.width, h = Screen.height;
        EngineHost.endOfFrame.Add(() => File.WriteAllBytes(path, Texture2D.Png(w, h)));
    }
}

public class WWWForm
{
    readonly List<string> fields = new();
    public void AddField(string fieldName, string value) => fields.Add(WWW.EscapeURL(fieldName) + "=" + WWW.EscapeURL(value));
    public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) =>
        fields.Add(WWW.EscapeURL(fieldName) + "=" + Convert.ToBase64String(contents));
    /// <summary>The fields url-encoded (binary data as base64).</summary>
    public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
}

/// <summary>No network here: a request finishes on a later frame with the error "no network" and a blank texture.</summary>
public class WWW : IDisposable
{
    readonly int frame = EngineHost.frameCount;
    public string url { get; }
    public WWW(string url, WWWForm form = null) { this.url = url; }
    public bool isDone => EngineHost.frameCount > frame;
    public string error => isDone ? "no network" : null;
    public string text => "";
    public Texture2D texture => new Texture2D(8, 8);
    public void Dispose() { }
    public static string EscapeURL(string s) => Uri.EscapeDataString(s).Replace("%20", "+");
    public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
}

/// <summary>A plain orthographic camera: screen = (world - camera position) / (orthographicSize * aspect, orthographicSize) mapped to pixels.</summary>
public class Camera : Behaviour
{
    public float orthographicSize = 1f;
    public float aspect => (float)Screen.width / Screen.height;
    public Vector3 WorldToScreenPoint(Vector3 p)
    {
        Vector3 c = transform.position;
        float hw = Screen.width / 2f, hh = Screen.height / 2f;
        return new Vector3((p.x - c.x) / (orthographicSize * aspect) * hw + hw, (p.y - c.y) / orthographicSize * hh + hh, p.z - c.z);
    }
    public Vector3 ScreenToWorldPoint(Vector3 s)
    {
        Vector3 c = transform.position;
        float hw = Screen.width / 2f, hh = Screen.height / 2f;
        return new Vector3((s.x - hw) / hw * orthographicSize * aspect + c.x, (s.y - hh) / hh * orthographicSize + c.y, s.z + c.z);
    }
}

public class ParticleSystem : Component
{
    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
}

public class Canvas : Behaviour
{
    public int sortingOrder;
}
