// Stand-in for Unity's UI package (UnityEngine.UI, .Events, .EventSystems), scene management, the audio mixer, and the post-processing package's camera component.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg); }
    }
}

namespace UnityEngine
{
    /// <summary>The alpha a UI element is drawn with.</summary>
    public class CanvasRenderer
    {
        float alpha = 1f;
        internal int fade;
        public void SetAlpha(float a) { alpha = a; }
        public float GetAlpha() { return alpha; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        readonly CanvasRenderer renderer = new CanvasRenderer();
        public CanvasRenderer canvasRenderer { get { return renderer; } }

        /// <summary>Moves the canvas renderer's alpha to alpha over duration seconds; a new fade replaces a running one.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CanvasRenderer r = renderer;
            int id = ++r.fade;
            float from = r.GetAlpha(), elapsed = 0f;
            if (duration <= 0f) { r.SetAlpha(alpha); return; }
            Engine.tweens.Add(() =>
            {
                if (r.fade != id || destroyed) return false;
                elapsed += ignoreTimeScale ? Engine.FrameTime : Time.deltaTime;
                r.SetAlpha(from + (alpha - from) * Mathf.Clamp01(elapsed / duration));
                return elapsed < duration;
            });
        }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : Behaviour, ISelectHandler
    {
        public bool interactable = true;

        public void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>Would show the highlight.</summary>
        public virtual void OnSelect(BaseEventData eventData) { }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        bool on = true;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        /// <summary>A new value raises onValueChanged.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// These are plain fields, so a new range does not clamp the current value again, unlike
        /// Unity's Slider, whose min and max setters reapply it.
        /// </summary>
        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        float current;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        /// <summary>Clamped to the range (and rounded with wholeNumbers); a new value raises onValueChanged.</summary>
        public float value
        {
            get { return current; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    /// <summary>Keeps the selected object; selecting one tells its select handlers.</summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        GameObject selected;

        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }

        public GameObject currentSelectedGameObject { get { return selected; } }

        public void SetSelectedGameObject(GameObject go)
        {
            if (go == selected) return;
            selected = go;
            if (go == null) return;
            // Every select handler on the object is called, disabled ones too, and the old
            // selection gets no deselect event; Unity's event system skips inactive or disabled
            // components and sends OnDeselect.
            foreach (Component c in go.components.ToArray())
                if (c is ISelectHandler) ((ISelectHandler)c).OnSelect(new BaseEventData());
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name;

        /// <summary>The scene's top objects; those kept on load belong to no scene.</summary>
        public GameObject[] GetRootGameObjects()
        {
            return Engine.objects.FindAll(go => go.transform.parent == null && !go.keptOnLoad).ToArray();
        }
    }

    /// <summary>Loads take effect at the end of the frame, by the builders the host registered.</summary>
    public static class SceneManager
    {
        /// <summary>
        /// The mode is ignored, so an additive load replaces the scene as a single one does.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { Engine.pendingScene = sceneName; }
        public static void LoadScene(int sceneBuildIndex) { Engine.pendingScene = Engine.scenes[sceneBuildIndex].Key; }

        /// <summary>Loads once allowSceneActivation is true, then sets isDone.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation { scene = sceneName };
            Engine.pendingAsync = op;
            return op;
        }

        public static Scene GetActiveScene() { return new Scene { name = Engine.sceneName }; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        /// <summary>
        /// Any name is accepted and kept; Unity returns false for a name the mixer does not expose,
        /// and GetFloat here returns false until that name has been set.
        /// </summary>
        public bool SetFloat(string name, float value) { floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return floats.TryGetValue(name, out value); }
    }
}

namespace UnityEngine.PostProcessing
{
    /// <summary>Stand-in for the post-processing package's camera component: nothing but enabled.</summary>
    public class PostProcessingBehaviour : Behaviour { }
}
