// Stand-in for Unity's textures, sprites, cameras, animators, audio and physics (UnityEngine): they
// hold their data. Camera.Render fills its target with its background colour, ReadPixels copies
// the active target, PlayOneShot counts the clip as played, Physics.Raycast hits the ground y = 0.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        // The colour of each pixel, rows bottom-up.
        internal Color[] pixels = new Color[0];
    }

    public class Texture2D : Texture
    {
        public readonly TextureFormat format;
        public bool isReadable { get; private set; } = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; this.format = format;
            pixels = new Color[width * height];
        }

        public void LoadRawTextureData(byte[] data)
        {
            int size = format == TextureFormat.RGB24 ? 3 : 4;
            for (int i = 0; i < pixels.Length && (i + 1) * size <= data.Length; i++)
                pixels[i] = new Color32(data[i * size], data[i * size + 1], data[i * size + 2], size == 4 ? data[i * size + 3] : (byte)255);
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) isReadable = false; }
        /// <summary>
        /// The coordinates index the array directly, so a value outside the texture throws here,
        /// while Unity clamps or repeats it by the texture's wrap mode; readability is not checked
        /// either.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[y * width + x];

        // Copies from the active render texture.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            // With no active render texture nothing is copied, while Unity reads from the screen.
            if (from == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < from.width && sy < from.height && dx < width && dy < height) pixels[dy * width + dx] = from.pixels[sy * from.width + sx];
                }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }
        public static RenderTexture GetTemporary(int width, int height, int depth) => new RenderTexture(width, height, depth);
        public static void ReleaseTemporary(RenderTexture texture) => Destroy(texture);
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        // Left, bottom, right, top: a sliced sprite's edges.
        public Vector4 border { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border };
    }

    public class Material : Object { }

    public sealed class Camera : Behaviour
    {
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor;
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, aspect = 16f / 9f;
        public RenderTexture targetTexture;
        public static Camera main => Array.Find(FindObjectsByType<Camera>(FindObjectsSortMode.None), c => c.enabled && c.tag == "MainCamera");
        public void Render()
        {
            // No geometry is drawn; with any other clear flags, or with no target, every pixel
            // stays as it was, while Unity would still render the scene.
            if (targetTexture == null || clearFlags != CameraClearFlags.SolidColor) return;
            for (int i = 0; i < targetTexture.pixels.Length; i++) targetTexture.pixels[i] = backgroundColor;
        }
    }

    public sealed class Animator : Behaviour
    {
        public AnimatorUpdateMode updateMode;
        public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public readonly List<string> triggers = new List<string>();
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);
        /// <summary>
        /// Advances nothing, while Unity's animator steps its state machine by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        float[] data = new float[0];
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool SetData(float[] values, int offset)
        {
            Array.Copy(values, 0, data, offset, Math.Min(values.Length, data.Length - offset));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public float spatialBlend, volume = 1f;
        public bool playOnAwake = true;
        public readonly List<AudioClip> played = new List<AudioClip>();
        public void PlayOneShot(AudioClip clip) => played.Add(clip);
    }

    public sealed class Rigidbody : Component { }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
    }

    public static class Physics
    {
        // The ground is the plane y = 0.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            if (direction.y >= 0 || origin.y < 0) return false;
            float distance = origin.y / -direction.normalized.y;
            if (distance > maxDistance) return false;
            hit = new RaycastHit { point = origin + direction.normalized * distance, normal = Vector3.up, distance = distance };
            return true;
        }
    }
}
