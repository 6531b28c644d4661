// Stand-in for the Unity engine and TextMeshPro: the members that the mod and the example call.
// MonoBehaviour.RunFrame is the host's frame loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal virtual bool Dead => false;

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.Dead, bn = b is null || b.Dead;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Only a GameObject can be destroyed here, and it goes at once. In Unity a component can
        /// be destroyed on its own, and destruction waits until the end of the frame.
        /// </summary>
        public static void Destroy(Object o) => (o as GameObject).Kill();

        /// <summary>
        /// Only a GameObject can be copied here. Its components are shallow member copies whose
        /// Awake is not called; Unity deep-copies serialized fields and calls Awake on an active
        /// copy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)(Object)(original as GameObject).Clone(parent, "(Clone)");

        // Nothing unloads scenes here.
        public static void DontDestroyOnLoad(Object o) { }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.Scene.Where(go => go.activeInHierarchy).SelectMany(go => go.Components.OfType<T>()).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool Dead => gameObject.Dead;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Camera : Component { }

    public class MonoBehaviour : Component
    {
        private bool _started;

        /// <summary>
        /// The host's frame: advances Time, then calls Start once and Update on each active behaviour.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
            foreach (MonoBehaviour b in FindObjectsOfType<MonoBehaviour>())
            {
                if (b.Dead || !b.gameObject.activeInHierarchy) continue;
                if (!b._started) { b._started = true; b.Call("Start"); }
                b.Call("Update");
            }
        }

        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public sealed class GameObject : Object
    {
        private bool _destroyed;
        internal override bool Dead => _destroyed;
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Components.Add(transform);
            Scene.Add(this);
        }

        /// <summary>
        /// No OnEnable or OnDisable is called here, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Awake runs even when the object is inactive; Unity waits until the GameObject is active.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            Components.Add(c);
            (c as MonoBehaviour)?.Call("Awake");
            return c;
        }

        public T GetComponent<T>() where T : class => Components.OfType<T>().FirstOrDefault();

        internal void Kill()
        {
            for (int i = transform.childCount - 1; i >= 0; i--) transform.GetChild(i).gameObject.Kill();
            foreach (Component c in Components) (c as MonoBehaviour)?.Call("OnDestroy");
            _destroyed = true;
            Scene.Remove(this);
            transform.SetParent(null);
        }

        internal GameObject Clone(Transform parent, string suffix)
        {
            var copy = new GameObject(name + suffix) { activeSelf = activeSelf };
            Transform t = copy.transform;
            t.SetParent(parent);
            t.localPosition = transform.localPosition;
            t.localRotation = transform.localRotation;
            t.localScale = transform.localScale;
            foreach (Component c in Components)
                if (!(c is Transform)) { Component k = c.Copy(); k.gameObject = copy; copy.Components.Add(k); }
            foreach (Transform child in transform.Children) child.gameObject.Clone(t, "");
            return copy;
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];
        /// <summary>
        /// Only a direct child with exactly this name is found here; Unity's Find also accepts a
        /// path such as "a/b".
        /// </summary>
        public Transform Find(string n) => Children.Find(c => c.name == n);

        /// <summary>
        /// The local position is kept and the world position changes with the new parent; Unity's
        /// SetParent(p) keeps the world position by default.
        /// </summary>
        internal void SetParent(Transform p)
        {
            parent?.Children.Remove(this);
            parent = p;
            p?.Children.Add(this);
        }

        // World space ignores the parents' scale: no part here sits under a scaled parent.
        public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Vector3 InverseTransformPoint(Vector3 p) => Quaternion.Inverse(rotation) * (p - position);

        // The mod turns parts in their own space only.
        public void Rotate(float x, float y, float z, Space space) => localRotation *= Quaternion.Euler(x, y, z);
    }

    public enum Space { Self }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
        public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
    }

    // Rotations handed on to System.Numerics, whose products and Euler order match Unity's.
    public struct Quaternion
    {
        private N.Quaternion _q;
        private Quaternion(N.Quaternion q) { _q = q; }
        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
        public static Quaternion Inverse(Quaternion a) => new Quaternion(N.Quaternion.Inverse(a._q));
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a._q * b._q);

        public static Vector3 operator *(Quaternion a, Vector3 v)
        {
            N.Vector3 r = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), a._q);
            return new Vector3(r.X, r.Y, r.Z);
        }

        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t) => new Quaternion(N.Quaternion.Slerp(a._q, b._q, t));
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180), Rad2Deg = (float)(180 / Math.PI);
        public static float Clamp01(float v) => Math.Clamp(v, 0, 1);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public sealed class AssetBundle : Object
    {
        private readonly List<GameObject> _assets = new List<GameObject>();

        /// <summary>
        /// Reads a placeholder bundle: plain text, an object a line, nested by leading spaces, with
        /// an optional local position "x y z", or "text" for a TMP_Text. Assets stay out of the scene.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            var bundle = new AssetBundle();
            var open = new List<Transform>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Trim().Split(' ');
                int depth = line.Length - line.TrimStart().Length;
                var go = new GameObject(f[0]);
                GameObject.Scene.Remove(go);
                if (depth == 0) bundle._assets.Add(go);
                else go.transform.SetParent(open[depth - 1]);
                // A line indented by d spaces closes every open object at depth d or deeper and
                // nests under the one at d-1, so indentation must rise one space at a time.
                open.RemoveRange(depth, open.Count - depth);
                open.Add(go.transform);
                if (f.Length == 4) go.transform.localPosition = new Vector3(Num(f[1]), Num(f[2]), Num(f[3]));
                if (f[f.Length - 1] == "text") go.AddComponent<TMPro.TMP_Text>();
            }
            return bundle;
        }

        private static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        public T LoadAsset<T>(string name) where T : Object => _assets.Find(a => a.name == name) as T;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }
}
