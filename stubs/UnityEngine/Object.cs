// Stand-in for the Unity engine's objects (Object, GameObject, Component, Transform, MonoBehaviour): the
// engine is the host of the game's scripts and is not rebuilt; only what the scripts and the host call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static GameObject Instantiate(GameObject original) =>
            Instantiate(original, original.transform.position, original.transform.rotation);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var clone = Clone(original, null);
            clone.name += "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }

        static GameObject Clone(GameObject original, Transform parent)
        {
            var clone = new GameObject(original.name) { tag = original.tag, active = original.active };
            clone.transform.position = original.transform.position;
            clone.transform.rotation = original.transform.rotation;
            clone.transform.localScale = original.transform.localScale;
            clone.transform.SetParent(parent);
            foreach (var component in original.components)
            {
                var copy = (Component)component.MemberwiseClone();
                copy.gameObject = clone;
                clone.components.Add(copy);
            }
            foreach (var child in original.transform.children)
            {
                Clone(child.gameObject, clone.transform);
            }
            return clone;
        }

        /// <summary>The object goes at the end of the frame, or t seconds later.</summary>
        public static void Destroy(GameObject obj, float t = 0f) => Engine.doomed.Add((obj, Time.now + t));

        /// <summary>A material holds no engine resource here, so there is nothing more to release.</summary>
        public static void DestroyImmediate(Object obj) { }

        /// <summary>The active objects of the scene, in creation order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.Live().SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public Transform transform;
        public string tag = "Untagged";
        /// <summary>The scene that holds this object when it is a root; null makes it a prefab, an asset
        /// outside the scene.</summary>
        public Scene scene = SceneManager.GetActiveScene();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            all.Add(this);
        }

        internal static List<GameObject> Live() =>
            all.Where(g => g.transform.root.gameObject.scene == SceneManager.GetActiveScene() && g.activeInHierarchy).ToList();

        bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => active = value;

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>This object first, then its active children, depth first in hierarchy order.</summary>
        public T[] GetComponentsInChildren<T>() =>
            Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);

        public void SendMessage(string methodName, object value)
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                Engine.Call(behaviour, methodName, value);
            }
        }

        /// <summary>An active object by name, or by a path such as "/Canvas/Child" from a root.</summary>
        public static GameObject Find(string name)
        {
            var path = name.TrimStart('/').Split('/');
            return Live().FirstOrDefault(g => g.Is(path, path.Length - 1, name.StartsWith("/")));
        }

        bool Is(string[] path, int i, bool fromRoot) =>
            name == path[i] && (i == 0 ? !fromRoot || transform.parent == null
                                       : transform.parent != null && transform.parent.gameObject.Is(path, i - 1, fromRoot));
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    /// <summary>Position and rotation are the world's; a parent only places the object in the hierarchy.</summary>
    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        internal Transform root => parent == null ? this : parent.root;

        public Vector3 forward => rotation * new Vector3(0, 0, 1);

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>0 until Awake, 1 until Start, then 2.</summary>
        internal int state;

        /// <summary>A disabled behaviour gets no Update or LateUpdate.</summary>
        public bool enabled = true;

        /// <summary>Runs the routine at once up to its first yield.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Start(this, routine, false);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Engine.Start(this, Repeat(methodName, time, repeatRate), true);

        IEnumerator Repeat(string methodName, float time, float repeatRate)
        {
            yield return new WaitForSeconds(time);
            while (true)
            {
                Engine.Call(this, methodName);
                yield return new WaitForSeconds(repeatRate);
            }
        }

        public void CancelInvoke() => Engine.routines.RemoveAll(r => r.owner == this && r.invoke);
    }
}
