// Stand-in for Unity's player loop, clock, input and scene loading. The host drives it: Engine.Step
// advances a simulated clock, calls Update on live MonoBehaviours, advances coroutines, then calls OnGUI;
// Input.Press / Release play the keyboard; SceneManager.LoadScene raises sceneLoaded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private sealed class Routine
        {
            public MonoBehaviour Owner;
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public Func<bool> Waiting = () => false;
        }

        private static readonly List<Routine> Routines = new List<Routine>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>One frame: the clock moves by dt, then Update, coroutines and OnGUI run.</summary>
        public static void Step(float dt = 1f / 60f)
        {
            Time.Advance(dt);
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
                if (!b.destroyed) Call(b, "Update");
            foreach (Routine r in Routines.ToList()) Resume(r);
            GUI.labels.Clear();
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
                if (!b.destroyed) Call(b, "OnGUI");
            Input.EndFrame();
        }

        /// <summary>Steps frames of dt until the given seconds have passed.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0f; t < seconds; t += dt) Step(dt);
        }

        /// <summary>Ends the session: every object, coroutine, key and sceneLoaded listener goes.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.Live.ToList()) Object.Destroy(go);
            Routines.Clear();
            Input.EndFrame();
            Input.ReleaseAll();
            SceneManagement.SceneManager.ClearListeners();
        }

        internal static void Call(object target, string method)
        {
            Type type = target.GetType();
            if (!Methods.TryGetValue((type, method), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Methods[(type, method)] = m;
            }
            m?.Invoke(target, null);
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { Owner = owner };
            r.Stack.Push(routine);
            Routines.Add(r);
            Resume(r);   // runs up to its first yield at once, as Unity does
        }

        private static void Resume(Routine r)
        {
            // A coroutine stops only when its owner is destroyed, unlike Unity, where deactivating
            // the owner's GameObject also stops it.
            if (r.Owner == null) { Routines.Remove(r); return; }
            if (r.Waiting()) return;
            r.Waiting = () => false;
            while (r.Stack.Count > 0)
            {
                IEnumerator top = r.Stack.Peek();
                bool more;
                // As in Unity, a coroutine that throws is logged and stopped; the frame goes on.
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogError(e); Routines.Remove(r); return; }
                if (!more) { r.Stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { r.Stack.Push(nested); continue; }
                if (current is WaitForSeconds w)
                {
                    float until = Time.time + w.seconds;
                    r.Waiting = () => Time.time < until;
                }
                else if (current is WaitForSecondsRealtime wr)
                {
                    float until = Time.realtimeSinceStartup + wr.seconds;
                    r.Waiting = () => Time.realtimeSinceStartup < until;
                }
                return;
            }
            Routines.Remove(r);
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime => time;
        public static float unscaledDeltaTime => deltaTime;
        /// <summary>
        /// In this stub realtimeSinceStartup is the simulated clock, unlike Unity, where it follows
        /// the wall clock whatever the frames do.
        /// </summary>
        public static float realtimeSinceStartup => time;

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
        }
    }

    public enum KeyCode { None, Return, E, UpArrow, DownArrow, RightArrow, LeftArrow, KeypadEnter, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Tapped = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKey(KeyCode key) => Held.Contains(key);

        /// <summary>The key goes down in the next frame; unless held, it is let go after that frame.</summary>
        public static void Press(KeyCode key, bool hold = false)
        {
            Down.Add(key);
            Held.Add(key);
            if (!hold) Tapped.Add(key);
        }

        public static void Release(KeyCode key) => Held.Remove(key);
        internal static void ReleaseAll() => Held.Clear();

        internal static void EndFrame()
        {
            Down.Clear();
            Held.ExceptWith(Tapped);
            Tapped.Clear();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>A Single load destroys the live objects not kept with DontDestroyOnLoad, then raises sceneLoaded.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // The load finishes within this call, unlike Unity, where LoadScene completes in the
            // next frame.
            if (mode == LoadSceneMode.Single)
                foreach (GameObject go in GameObject.Live.ToList())
                    if (go.transform.parent == null && !go.keepOnLoad) Object.Destroy(go);
            sceneLoaded?.Invoke(new Scene { name = sceneName }, mode);
        }

        internal static void ClearListeners() => sceneLoaded = null;
    }
}
