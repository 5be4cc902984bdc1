// Stand-in for the Unity engine: objects, components and frames, with only what the plug-in and
// the other stand-ins call. It renders nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }

        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public static class Time
    {
        public static float time { get; private set; }

        // Runs one frame of the given length: the clock advances, each live behaviour's Update runs,
        // then the objects destroyed during the frame go.
        public static void RunFrame(float seconds)
        {
            time += seconds;
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>()) Object.Call(b, "Update");
            Object.DestroyPending();
        }
    }

    public class Object
    {
        private static readonly List<Object> live = new List<Object>();
        private static readonly List<Object> pending = new List<Object>();
        private bool destroyed;

        public Object() { live.Add(this); }

        public virtual string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            if (Gone(a) || Gone(b)) return Gone(a) && Gone(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return base.Equals(o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        private static bool Gone(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        // The object goes at the end of the frame; a GameObject takes its components with it.
        public static void Destroy(Object o) { pending.Add(o); }

        public static T[] FindObjectsOfType<T>() where T : Object { return live.OfType<T>().ToArray(); }

        internal static void DestroyPending()
        {
            foreach (Object o in pending.ToArray())
            {
                o.destroyed = true;
                live.Remove(o);
                if (o is GameObject g) foreach (Component c in g.components) { c.destroyed = true; live.Remove(c); }
            }
            pending.Clear();
        }

        // Runs a message such as Awake or Update, private or not, where the object declares it.
        internal static void Call(Object o, string message)
        {
            MethodInfo m = o.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) m.Invoke(o, null);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
        }

        public Transform transform { get; private set; }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            Call(c, "Awake");
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T found) return found;
            return default(T);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        // The object itself first, then each parent upwards.
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Transform parent;
    }

    public class MonoBehaviour : Component { }
}
