// Stand-in for Unity's physics, rendering, audio, IMGUI and JsonUtility surface. Values only: no physics
// engine, no renderer and no sound. Raycasts hit nothing; GUI labels drawn in a frame are kept as text
// (GUI.Labels), less those scrolled out of a scroll view, so the host can read the menu; JsonUtility
// hands public fields to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
    public enum ForceMode { Force, Impulse, VelocityChange, Acceleration }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // There are no colliders here, so a ray never hits.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(origin, direction, out hitInfo, maxDistance, ~0, QueryTriggerInteraction.UseGlobal);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            return false;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        /// <summary>
        /// The position is kept apart from the transform here, unlike Unity, where a Rigidbody's
        /// position follows its transform.
        /// </summary>
        public Vector3 position { get; set; }
        public bool isKinematic { get; set; }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            // Only VelocityChange alters velocity and the other modes are ignored, unlike Unity,
            // which applies them in the physics step.
            if (mode == ForceMode.VelocityChange) velocity += force;
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f);
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The first active Camera is returned whatever its tag, unlike Unity, which looks for one
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
    }

    public class Shader : Object
    {
        /// <summary>
        /// A new shader comes back for any name, unlike Unity, which gives null when none is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Reads the PNG's size from its header; false when the bytes are no PNG.</summary>
        public bool LoadImage(byte[] data)
        {
            // Unlike Unity, no pixels are decoded and JPEG data is refused.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        public void Apply() { }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; }
        public Texture mainTexture { get; set; }

        public void SetFloat(string propertyName, float value) => _properties[propertyName] = value;
        public void SetColor(string propertyName, Color value) => _properties[propertyName] = value;
        public void SetTexture(string propertyName, Texture value) => _properties[propertyName] = value;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
    }

    public class Mesh : Object { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        // A unit mesh under the object's transform.
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; }
        public float maxDistance { get; set; }
        public float volume { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true from here on, unlike Unity, where it turns false when a non-looping
        /// clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; }
        public int fontSize { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class Screen
    {
        public static int height => 1080;
    }

    public static class GUI
    {
        internal static readonly List<string> labels = new List<string>();

        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();
        /// <summary>The text drawn in the last frame's OnGUI, in drawing order.</summary>
        public static IReadOnlyList<string> Labels => labels;

        public static void Box(Rect position, string text) { if (text.Length > 0) labels.Add(text); }
        // While a scroll view is open, the visible band of its content; a label not wholly inside is not seen.
        private static (float top, float bottom)? scrollBand;

        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (scrollBand is not { } band || (position.y >= band.top && position.y + position.height <= band.bottom))
                labels.Add(text);
        }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            scrollBand = (scrollPosition.y, scrollPosition.y + position.height);
            return scrollPosition;
        }
        public static void EndScrollView() => scrollBand = null;
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Compact = new JsonSerializerOptions { IncludeFields = true };
        private static readonly JsonSerializerOptions Pretty = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        /// <summary>
        /// Unlike Unity's JsonUtility, public properties are written and private fields marked for
        /// serialization are not.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint) => JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? Pretty : Compact);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Compact);
    }
}
