// Stand-in for the Unity engine: textures, sprites, IMGUI (GUI/GUILayout to the text screen),
// Animator, AnimationCurve, Canvas, CanvasGroup, CanvasRenderer, VideoPlayer, TextMeshPro.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[Math.Max(0, width * height)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        public void Apply() { }
    }

    public class Sprite : Object
    {
        internal Texture2D texture;
        internal Rect rect;

        /// <summary>
        /// Pivot and pixels per unit are dropped, whereas Unity's Sprite keeps both and reports
        /// them through its pivot and pixelsPerUnit properties.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect };
    }

    public class GUI
    {
        public delegate void WindowFunction(int id);
        /// <summary>
        /// Draws and records nothing, so a drawn texture never shows in the host's dump, whereas
        /// Unity draws it on screen.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
    }

    // What OnGUI draws in a frame is recorded; the host's `dump` prints the last frame's record and
    // `click <label>` makes GUILayout.Button(label) return true once.
    public static class GUILayout
    {
        static List<string> drawing = new List<string>();
        internal static List<string> lastFrame = new List<string>();
        internal static readonly HashSet<string> clicks = new HashSet<string>();

        internal static void BeginFrame() => drawing = new List<string>();
        internal static void EndFrame() => lastFrame = drawing;

        internal static void Clear()
        {
            drawing = new List<string>();
            lastFrame = new List<string>();
            clicks.Clear();
        }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text)
        {
            drawing.Add("window " + text);
            func(id);
            return screenRect;
        }

        public static void Label(string text) => drawing.Add("  label " + text);

        public static bool Button(string text)
        {
            drawing.Add("  button " + text);
            return clicks.Remove(text);
        }
    }

    public class Animator : Behaviour
    {
        internal readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        internal string state;
        public float speed { get; set; } = 1;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void SetBool(int id, bool value) => bools[id] = value;
        /// <summary>
        /// The layer and normalized time are ignored and only the state name is kept, whereas Unity
        /// starts the state at that normalized time on that layer.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) => state = stateName;
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>
        /// Interpolates in straight lines between keys, whereas Unity's curve uses each key's
        /// tangents for a smooth Hermite curve, so the values match Unity only at the keys; for
        /// example keys (0,0) and (2,10) give 5 at time 1.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time < keys[i].time)
                {
                    var a = keys[i - 1];
                    var b = keys[i];
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            return keys[keys.Length - 1].value;
        }
    }

    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp(value, 0, 1); }
    }

    public class CanvasRenderer : Component
    {
        Color color = Color.white;
        public void SetAlpha(float alpha) => color.a = alpha;
        public Color GetColor() => color;
    }

    public class TextGenerator
    {
        internal TextGenerator(int visible) { characterCountVisible = visible; }
        public int characterCountVisible { get; }
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length { get; set; }
    }

    // Plain playback state: Prepare completes on the next frame, time advances while playing.
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler prepareCompleted;

        readonly Dictionary<ushort, float> volumes = new Dictionary<ushort, float>();
        bool preparing, isPrepared;
        public VideoClip clip;
        public string url;
        public bool isPlaying { get; private set; }
        public double time { get; set; }
        public double length => clip != null ? clip.length : 0;

        public void Prepare() => preparing = !isPrepared;

        public void Play()
        {
            Prepare();
            isPlaying = true;
        }

        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = isPrepared = preparing = false;
            time = 0;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume) => volumes[trackIndex] = volume;
        public float GetDirectAudioVolume(ushort trackIndex) => volumes.TryGetValue(trackIndex, out var v) ? v : 1;

        void Update()
        {
            if (preparing)
            {
                preparing = false;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
                return;
            }
            if (!isPlaying || !isPrepared) return;
            time += Time.deltaTime;
            if (length > 0 && time >= length)
            {
                time = length;
                isPlaying = false;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { }
}

namespace UnityEngine.Device
{
    public static class Screen { }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        [UnityEngine.SerializeField] string m_text = "";
        public string text { get => m_text; set => m_text = value; }
    }
}
