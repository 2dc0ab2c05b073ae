// Stand-in for the Unity player loop (UnityEngine): builds scenes, runs the life cycle, frames, coroutines and destroys. The host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The engine's part, with the few entry points a host needs: register the scenes, run
    /// frames, start afresh. One frame: input, pending Starts, physics messages, Update,
    /// coroutines, end-of-frame coroutines, destroys, scene loads.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Every frame advances time by exactly one sixtieth of a second, times timeScale, unlike
        /// Unity, where deltaTime follows the real length of each frame.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        /// <summary>Exceptions thrown by scripts: logged and kept, as Unity logs them and goes on.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<Repeat> invokes = new List<Repeat>();
        internal static readonly List<Func<bool>> tweens = new List<Func<bool>>();
        internal static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        internal static string pendingScene;
        internal static AsyncOperation pendingAsync;
        internal static string sceneName = "";
        internal static int frame;
        /// <summary>Bumped by every change that can move, add or remove a collider.</summary>
        internal static int version;
        internal static double time;
        static bool building;

        internal class Repeat { public MonoBehaviour owner; public string method; public double next; public float rate; }

        /// <summary>True while a scene load will take effect at the end of a frame.</summary>
        public static bool loadPending { get { return pendingScene != null || (pendingAsync != null && pendingAsync.allowSceneActivation); } }

        /// <summary>Adds a scene builder; build indices follow the order of registration.</summary>
        public static void RegisterScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }

        /// <summary>Forgets every object, scene, key and stored state of the stand-in.</summary>
        public static void Reset()
        {
            // Every object of the last run reads as destroyed, as a fresh start leaves none.
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear(); coroutines.Clear(); toDestroy.Clear(); invokes.Clear(); tweens.Clear(); scenes.Clear();
            exceptions.Clear();
            pendingScene = null; pendingAsync = null; sceneName = ""; frame = 0; time = 0; building = false;
            Time.timeScale = 1f; Time.deltaTime = 0f;
            Input.Reset(); PlayerPrefs.Reload(); Screen.Reset(); Physics.Reset();
            AudioListener.volume = 1f; Cursor.visible = true; QualitySettings.vSyncCount = 0; Application.Reset();
            UnityEngine.EventSystems.EventSystem.current = null;
            Rewired.ReInput.Reset();
        }

        public static void RunSeconds(float seconds)
        {
            for (int i = 0, n = (int)Math.Round(seconds / FrameTime); i < n; i++) Frame();
        }

        public static void Frame()
        {
            frame++;
            Time.deltaTime = FrameTime * Time.timeScale;
            time += Time.deltaTime;
            Input.NextFrame();

            foreach (MonoBehaviour m in Behaviours())
            {
                if (m.awoken && !m.started && m.isActiveAndEnabled)
                {
                    m.started = true;
                    Send(m, "Start");
                }
            }

            // As in Unity, physics does not step while time stands still.
            if (Time.timeScale > 0f) Physics.Step();

            foreach (MonoBehaviour m in Behaviours())
                if (m.started && m.isActiveAndEnabled && !m.destroyed) Send(m, "Update");

            ResumeCoroutines(false);

            foreach (Repeat r in invokes.ToArray())
            {
                if (r.owner.destroyed) { invokes.Remove(r); continue; }
                if (!r.owner.gameObject.activeInHierarchy || time + 1e-9 < r.next) continue;
                r.next += r.rate;
                Send(r.owner, r.method);
            }

            tweens.RemoveAll(t => !t());

            ResumeCoroutines(true);

            foreach (Object o in toDestroy.ToArray()) DestroyNow(o);
            toDestroy.Clear();

            if (pendingScene != null)
            {
                string s = pendingScene;
                pendingScene = null;
                Load(s);
            }
            else if (pendingAsync != null && pendingAsync.allowSceneActivation)
            {
                AsyncOperation op = pendingAsync;
                pendingAsync = null;
                Load(op.scene);
                op.isDone = true;
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components)
                    if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            return list;
        }

        internal static int SceneIndex(string name) { return scenes.FindIndex(s => s.Key == name); }

        static void Load(string name)
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && !go.keptOnLoad && !go.destroyed) DestroyNow(go);
            sceneName = name;
            int first = objects.Count;
            building = true;
            try { scenes[SceneIndex(name)].Value(); }
            finally { building = false; }
            foreach (GameObject go in objects.GetRange(first, objects.Count - first))
            {
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour m = c as MonoBehaviour;
                    if (m == null || m.awoken || !go.activeInHierarchy) continue;
                    m.awoken = true;
                    Send(m, "Awake");
                    if (m.enabled && go.activeInHierarchy) Send(m, "OnEnable");
                }
            }
        }

        internal static void Added(Component c)
        {
            MonoBehaviour m = c as MonoBehaviour;
            if (building || m == null || !c.gameObject.activeInHierarchy) return;
            m.awoken = true;
            Send(m, "Awake");
            if (m.enabled) Send(m, "OnEnable");
        }

        /// <summary>After go became active in the hierarchy: Awake where not yet, then OnEnable.</summary>
        internal static void Activate(GameObject go)
        {
            if (building) return;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour m = c as MonoBehaviour;
                if (m == null || m.destroyed) continue;
                if (!m.awoken) { m.awoken = true; Send(m, "Awake"); }
                if (m.enabled && go.activeInHierarchy) Send(m, "OnEnable");
            }
            foreach (Transform t in go.transform.children.ToArray())
                if (t.gameObject.activeSelf) Activate(t.gameObject);
        }

        /// <summary>Before go stops being active: OnDisable, and its coroutines end.</summary>
        internal static void Deactivate(GameObject go)
        {
            if (building) return;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour m = c as MonoBehaviour;
                if (m == null) continue;
                m.StopAllCoroutines();
                if (m.awoken && m.enabled) Send(m, "OnDisable");
            }
            foreach (Transform t in go.transform.children.ToArray())
                if (t.gameObject.activeSelf) Deactivate(t.gameObject);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour m = b as MonoBehaviour;
            if (building || m == null || !m.awoken || !b.gameObject.activeInHierarchy) return;
            Send(m, b.enabled ? "OnEnable" : "OnDisable");
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            GameObject go = o as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy) Deactivate(go);
                // No OnDestroy is sent for a destroyed object or component here, unlike Unity,
                // which calls OnDestroy on each destroyed script that has woken.
                MarkDestroyed(go);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                return;
            }
            Component c = (Component)o;
            MonoBehaviour m = c as MonoBehaviour;
            if (m != null && m.awoken && m.isActiveAndEnabled) Send(m, "OnDisable");
            if (m != null) m.StopAllCoroutines();
            c.destroyed = true;
            c.gameObject.components.Remove(c);
            version++;
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Component c in go.components)
            {
                if (c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
                c.destroyed = true;
            }
            go.destroyed = true;
            objects.Remove(go);
            version++;
            foreach (Transform t in go.transform.children) MarkDestroyed(t.gameObject);
        }

        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        /// <summary>Calls a script's message method by name, if it has one.</summary>
        internal static void Send(Component c, string name, object arg = null)
        {
            Type type = c.GetType();
            string key = type.FullName + "." + name;
            MethodInfo mi;
            if (!methods.TryGetValue(key, out mi))
            {
                for (Type t = type; t != null && mi == null; t = t.BaseType)
                    foreach (MethodInfo cand in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (cand.Name == name && cand.GetParameters().Length <= 1) { mi = cand; break; }
                methods[key] = mi;
            }
            if (mi == null) return;
            // The return value is dropped, so a message such as Start written as an IEnumerator
            // never runs its body here, unlike Unity, which runs it as a coroutine.
            try { mi.Invoke(c, mi.GetParameters().Length == 0 ? null : new object[] { arg }); }
            catch (TargetInvocationException e) { Log(e.InnerException); }
        }

        internal static void Log(Exception e)
        {
            exceptions.Add(e);
            Console.Error.WriteLine(e);
        }

        /// <summary>Runs a coroutine to its next yield and queues it behind the others waiting.</summary>
        internal static void Step(Coroutine c)
        {
            object y;
            try
            {
                if (c.done || !Alive(c) || !c.routine.MoveNext() || !Alive(c)) { c.done = true; return; }
                y = c.routine.Current;
            }
            catch (Exception e) { c.done = true; Log(e); return; }
            c.waitingOn = y;
            c.yieldFrame = frame;
            if (y is WaitForSeconds) c.resumeAt = time + ((WaitForSeconds)y).seconds;
            coroutines.Add(c);
        }

        /// <summary>A coroutine ends with its object's activity, as in Unity.</summary>
        static bool Alive(Coroutine c) { return !c.owner.destroyed && c.owner.gameObject.activeInHierarchy; }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object y = c.waitingOn;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (y is WaitForSeconds) return c.yieldFrame < frame && time + 1e-9 >= c.resumeAt;
            // Any other yielded value, such as a nested Coroutine or an AsyncOperation, resumes on
            // the next frame here, unlike Unity, which waits for it to finish.
            return c.yieldFrame < frame;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            List<Coroutine> waiting = coroutines;
            coroutines = new List<Coroutine>();
            List<Coroutine> ready = new List<Coroutine>();
            foreach (Coroutine c in waiting)
            {
                if (c.done) continue;
                if (Ready(c, endOfFrame)) ready.Add(c); else coroutines.Add(c);
            }
            foreach (Coroutine c in ready) Step(c);
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string scene;
        public bool allowSceneActivation = true;
        public bool isDone;
    }
}
