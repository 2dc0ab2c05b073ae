// Stand-in for Unity's rendering, animation and sound components (UnityEngine): nothing is drawn or heard; they keep what they are given.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class AudioClip : Object { }

    public class Shader
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
        }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string name, Color value) { colors[Shader.PropertyToID(name)] = value; }
        public Color GetColor(string name) { Color c; return colors.TryGetValue(Shader.PropertyToID(name), out c) ? c : Color.white; }
        public void SetFloat(int id, float value) { floats[id] = value; }
        public float GetFloat(string name) { float f; return floats.TryGetValue(Shader.PropertyToID(name), out f) ? f : 0f; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial = new Material();
        bool instanced;

        /// <summary>As in Unity, the first read makes this renderer its own copy of the material.</summary>
        public Material material
        {
            get
            {
                // The copy keeps the source's name unchanged, whereas Unity names the instanced
                // material after the source with " (Instance)" appended.
                if (!instanced) { sharedMaterial = new Material(sharedMaterial); instanced = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = false; }
        }

        /// <summary>True while active and inside the view of an enabled camera.</summary>
        public bool isVisible
        {
            get
            {
                // Visibility here means lying within a fixed 24 by 14 rectangle around an enabled
                // camera's x and y. Depth, rotation, projection and the renderer's size are all
                // ignored, unlike Unity's culling test against each camera's view.
                if (!gameObject.activeInHierarchy) return false;
                Vector3 p = transform.position;
                foreach (GameObject go in Engine.objects)
                {
                    Camera cam = go.activeInHierarchy ? go.GetComponent<Camera>() : null;
                    if (cam == null || !cam.enabled) continue;
                    Vector3 c = cam.transform.position;
                    if (System.Math.Abs(p.x - c.x) <= Camera.ViewWidth / 2 && System.Math.Abs(p.y - c.y) <= Camera.ViewHeight / 2) return true;
                }
                return false;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class Camera : Behaviour
    {
        /// <summary>The stand-in view: a rectangle about the camera's x and y.</summary>
        public const float ViewWidth = 24f, ViewHeight = 14f;
    }

    /// <summary>Plays no animation: what it is set to is not kept.</summary>
    public class Animator : Behaviour
    {
        public void SetBool(string name, bool value) { }
        public void SetTrigger(string name) { }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Once set, isPlaying stays true until Stop, even with no clip or after a non-looping clip
        /// would end. In Unity, it turns false in both cases.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip c) { }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }
}
