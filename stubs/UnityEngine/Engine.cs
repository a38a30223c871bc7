// Stand-in for the Unity engine's player loop, time, input, coroutines and scene manager: the host (the
// engine, not rebuilt) drives Engine.Frame, presses keys with Input.SetKey and reports physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Routine
        {
            internal MonoBehaviour owner;
            internal IEnumerator body;
            internal bool invoke;
            internal Func<bool> ready;
        }

        internal static readonly List<Routine> routines = new List<Routine>();
        internal static readonly List<(GameObject obj, double at)> doomed = new List<(GameObject, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        const double Slack = 1e-4; // float frame lengths add up a little short of a whole second

        /// <summary>One frame in Unity's order: Awake, Start, the host's physics, Update, coroutines and
        /// invokes, LateUpdate, the main camera's image effects, destruction, then a scene load.</summary>
        public static void Frame(float deltaTime, Action physics = null)
        {
            Time.deltaTime = deltaTime;
            Time.now += deltaTime;
            // Awake runs at the start of the next Frame for every behaviour still in state 0,
            // unlike Unity, which calls Awake as soon as an active object is created or
            // instantiated.
            foreach (var b in Behaviours(0)) { b.state = 1; Call(b, "Awake"); }
            foreach (var b in Behaviours(1)) { b.state = 2; Call(b, "Start"); }
            physics?.Invoke();
            foreach (var b in Behaviours(2).Where(b => b.enabled)) Call(b, "Update");
            foreach (var r in routines.ToArray())
            {
                if (routines.Contains(r) && r.ready()) Step(r);
            }
            foreach (var b in Behaviours(2).Where(b => b.enabled)) Call(b, "LateUpdate");
            Render();
            foreach (var d in doomed.ToArray())
            {
                if (d.at <= Time.now + Slack) { doomed.Remove(d); Kill(d.obj); }
            }
            Input.down.Clear();
            SceneManager.Load();
        }

        static List<MonoBehaviour> Behaviours(int state) =>
            GameObject.Live().SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.state == state).ToList();

        static void Render()
        {
            var camera = Camera.main;
            if (camera == null) return;
            var effects = camera.gameObject.components.OfType<MonoBehaviour>()
                .Where(b => b.state == 2 && Method(b.GetType(), "OnRenderImage") != null).ToList();
            var source = new RenderTexture();
            foreach (var effect in effects)
            {
                var destination = effect == effects[^1] && camera.targetTexture != null ? camera.targetTexture : new RenderTexture();
                Call(effect, "OnRenderImage", source, destination);
                source = destination;
            }
        }

        internal static void Kill(GameObject obj)
        {
            GameObject.all.Remove(obj);
            foreach (var b in obj.components.OfType<MonoBehaviour>().Where(b => b.state > 0)) Call(b, "OnDestroy");
            routines.RemoveAll(r => r.owner.gameObject == obj);
            obj.transform.SetParent(null);
            foreach (var child in obj.transform.children.ToArray()) Kill(child.gameObject);
        }

        static MethodInfo Method(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out var method))
            {
                methods[(type, name)] = method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            return method;
        }

        internal static void Call(MonoBehaviour behaviour, string name, params object[] args) =>
            Method(behaviour.GetType(), name)?.Invoke(behaviour, args);

        internal static void Start(MonoBehaviour owner, IEnumerator body, bool invoke)
        {
            var routine = new Routine { owner = owner, body = body, invoke = invoke };
            routines.Add(routine);
            Step(routine);
        }

        /// <summary>yield null waits a frame, WaitForSeconds game time, WaitUntil its condition.</summary>
        static void Step(Routine routine)
        {
            if (!routine.body.MoveNext())
            {
                routines.Remove(routine);
                return;
            }
            double until = Time.now + (routine.body.Current is WaitForSeconds wait ? wait.seconds : 0);
            routine.ready = routine.body.Current is WaitUntil condition ? condition.predicate : () => Time.now + Slack >= until;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        internal static double now;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    /// <summary>
    /// Only these three keys exist here, unlike Unity's KeyCode, which has a value for every key,
    /// so Play's press command accepts no other key name.
    /// </summary>
    public enum KeyCode { Space, LeftArrow, RightArrow }

    /// <summary>A key goes down for the frame after SetKey presses it, and stays held until released.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed) held.Remove(key);
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static bool anyKeyDown => down.Count > 0;
    }
}

namespace UnityEngine.SceneManagement
{
    public class Scene
    {
        public string name;
        internal Action build;
    }

    /// <summary>The host adds the scenes in build order, each with the code that builds it; a load
    /// replaces the scene at the end of the frame.</summary>
    public static class SceneManager
    {
        static readonly List<Scene> scenes = new List<Scene>();
        static Scene active, next;

        public static void AddScene(string name, Action build) => scenes.Add(new Scene { name = name, build = build });

        public static Scene GetActiveScene() => active;

        /// <summary>
        /// A name that was never added leaves next null, so nothing loads, whereas Unity reports an
        /// error for such a scene.
        /// </summary>
        public static void LoadScene(string sceneName) => next = scenes.Find(s => s.name == sceneName);

        public static void LoadSceneAsync(string sceneName) => LoadScene(sceneName);

        /// <summary>
        /// Returns nothing and loads at the end of the frame like LoadScene, unlike Unity, which
        /// returns an AsyncOperation that tracks the load.
        /// </summary>
        public static void LoadSceneAsync(int sceneBuildIndex) => next = scenes[sceneBuildIndex];

        internal static void Load()
        {
            if (next == null) return;
            foreach (var obj in GameObject.all.ToArray()) Engine.Kill(obj);
            active = next;
            next = null;
            active.build();
        }
    }
}
