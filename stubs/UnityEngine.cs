// Stand-in for the Unity engine: a scene of objects and components, transforms with positions and
// rotations, box colliders, frames that call Update and OnGUI, coroutines, key presses and an
// immediate-mode GUI. The host's side, Engine, plays the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> live = new List<Object>();
        private static int lastInstanceId;
        private readonly int instanceId = ++lastInstanceId;
        private bool destroyed;

        public string name { get; set; }

        public Object() => live.Add(this);

        public int GetInstanceID() => instanceId;

        public static T[] FindObjectsOfType<T>() where T : Object => live.OfType<T>().ToArray();

        /// <summary>Takes a GameObject, or a component's GameObject, out of the scene.</summary>
        public static void Destroy(Object target)
        {
            // Unlike Unity, which destroys only the component passed and waits until the end of
            // the frame, this stub removes the whole GameObject at once, calling OnDestroy and
            // dropping its coroutines on the spot.
            if (target == null) return;
            GameObject gameObject = target is Component component ? component.gameObject : target as GameObject;
            if (gameObject is null)
            {
                target.Forget();
                return;
            }
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>())
            {
                Engine.StopCoroutines(behaviour);
                Engine.Call(behaviour, "OnDestroy");
            }
            foreach (var part in gameObject.GetComponentsInChildren<Component>()) part.Forget();
            gameObject.Forget();
        }

        private void Forget()
        {
            destroyed = true;
            live.Remove(this);
        }

        public static bool operator ==(Object left, Object right)
            => ReferenceEquals(left, right) || (left is null || left.destroyed) && (right is null || right.destroyed);

        public static bool operator !=(Object left, Object right) => !(left == right);
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            if (component is MonoBehaviour behaviour) Engine.Call(behaviour, "Awake");
            return component;
        }

        public T GetComponent<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>The stand-in has no hierarchy: these are the object's own components.</summary>
        public T[] GetComponentsInChildren<T>() => components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public sealed class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            if (coroutine.Step()) Engine.Coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour Owner;
        private readonly IEnumerator routine;
        internal float DueTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            this.routine = routine;
        }

        /// <summary>Runs to the next yield; false once the routine has ended.</summary>
        internal bool Step()
        {
            if (!routine.MoveNext()) return false;
            // Any yielded value other than WaitForSecondsRealtime is due at once, so the routine
            // can resume in the same frame's pass. Unity waits at least one frame and honours its
            // other yield instructions, such as WaitForSeconds.
            DueTime = Time.unscaledTime + (routine.Current is WaitForSecondsRealtime wait ? wait.Seconds : 0f);
            return true;
        }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float Seconds;

        public WaitForSecondsRealtime(float time) => Seconds = time;
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public abstract Bounds bounds { get; }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size { get; set; }

        /// <summary>The world-aligned box around the box turned with its transform.</summary>
        public override Bounds bounds
        {
            get
            {
                // The stub has no collider centre or scale; Unity's bounds take both into account.
                Quaternion turn = transform.rotation;
                Vector3 a = turn * new Vector3(size.x, 0, 0), b = turn * new Vector3(0, size.y, 0), c = turn * new Vector3(0, 0, size.z);
                return new Bounds(transform.position, new Vector3(
                    Math.Abs(a.x) + Math.Abs(b.x) + Math.Abs(c.x),
                    Math.Abs(a.y) + Math.Abs(b.y) + Math.Abs(c.y),
                    Math.Abs(a.z) + Math.Abs(b.z) + Math.Abs(c.z)));
            }
        }
    }

    /// <summary>
    /// Nothing in this stub moves a body: velocities are only stored, where Unity's physics would
    /// move the body by them.
    /// </summary>
    public sealed class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion Inverse(Quaternion q)
        {
            float lengthSquared = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            return new Quaternion(-q.x / lengthSquared, -q.y / lengthSquared, -q.z / lengthSquared, q.w / lengthSquared);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        /// <summary>Turns the vector: v + 2w(q × v) + 2q × (q × v).</summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float tx = 2 * (q.y * v.z - q.z * v.y), ty = 2 * (q.z * v.x - q.x * v.z), tz = 2 * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + q.y * tz - q.z * ty,
                v.y + q.w * ty + q.z * tx - q.x * tz,
                v.z + q.w * tz + q.x * ty - q.y * tx);
        }
    }

    public struct Bounds
    {
        private readonly Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public bool Contains(Vector3 point)
            => Math.Abs(point.x - center.x) <= size.x / 2 && Math.Abs(point.y - center.y) <= size.y / 2 && Math.Abs(point.z - center.z) <= size.z / 2;
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public enum KeyCode { F6 }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.KeyDown == key;
    }

    public enum EventType { KeyDown, MouseUp, Repaint, Layout }

    /// <summary>The GUI event that OnGUI is handling.</summary>
    public class Event
    {
        public static Event current { get; internal set; } = new Event();
        public EventType type;
    }

    /// <summary>
    /// Here the width is a fixed, writable 1920; Unity reports the real screen width through a
    /// read-only property.
    /// </summary>
    public static class Screen
    {
        /// <summary>A setting.</summary>
        public static int width = 1920;
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static int RoundToInt(float value) => (int)Math.Round(value);
    }

    public static class Resources
    {
        /// <summary>
        /// Unity's version also returns assets and inactive objects; this returns only objects
        /// created and not yet destroyed.
        /// </summary>
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindObjectsOfType<Object>().Where(type.IsInstanceOfType).ToArray();
    }

    public static class GUI
    {
        public static void Box(Rect position, string text) => Engine.Draw("Box", position, text);
        public static void Label(Rect position, string text) => Engine.Draw("Label", position, text);

        public static bool Button(Rect position, string text)
        {
            Engine.Draw("Button", position, text);
            // A MouseUp at the click point alone counts as a click here; Unity needs the mouse to
            // go down and come up over the button.
            return Event.current.type == EventType.MouseUp && Engine.ClickPoint is (float x, float y)
                && x >= position.x && x <= position.x + position.width && y >= position.y && y <= position.y + position.height;
        }
    }

    /// <summary>The host's side: plays frames of 0.1 s of unscaled time and feeds them input.</summary>
    public static class Engine
    {
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static KeyCode? KeyDown;
        internal static (float, float)? ClickPoint;
        private static KeyCode? nextKey;
        private static (float, float)? nextClick;
        private static int frame;
        private static List<string> drawing = new List<string>();

        /// <summary>What GUI drew in the last frame: a line a control, with its Rect and text.</summary>
        public static IReadOnlyList<string> Drawn { get; private set; } = new List<string>();

        /// <summary>That key is down in the next frame only.</summary>
        public static void PressKey(KeyCode key) => nextKey = key;

        /// <summary>In the next frame, the GUI.Button whose Rect holds this point returns true.</summary>
        public static void Click(float x, float y) => nextClick = (x, y);

        public static void Run(float seconds)
        {
            for (int count = (int)Math.Round(seconds * 10); count > 0; count--)
            {
                Time.unscaledTime = ++frame / 10f;
                KeyDown = nextKey;
                ClickPoint = nextClick;
                nextKey = null;
                nextClick = null;
                foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>()) if (behaviour != null) Call(behaviour, "Update");
                foreach (var coroutine in Coroutines.ToArray())
                {
                    if (Coroutines.Contains(coroutine) && coroutine.DueTime <= Time.unscaledTime && !coroutine.Step())
                        Coroutines.Remove(coroutine);
                }
                // As in Unity, OnGUI runs once per GUI event: a Layout before each input event and
                // before the frame's one Repaint, where the controls are drawn.
                var events = new List<EventType>();
                if (KeyDown != null) events.Add(EventType.KeyDown);
                if (ClickPoint != null) events.Add(EventType.MouseUp);
                events.Add(EventType.Repaint);
                foreach (var type in events)
                {
                    foreach (var pass in new[] { EventType.Layout, type })
                    {
                        Event.current = new Event { type = pass };
                        drawing = new List<string>();
                        foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>()) if (behaviour != null) Call(behaviour, "OnGUI");
                    }
                }
                Drawn = drawing;
            }
        }

        internal static void Draw(string control, Rect position, string text)
            => drawing.Add(control + " (" + position.x + ", " + position.y + ", " + position.width + ", " + position.height + ") " + text);

        internal static void Call(MonoBehaviour behaviour, string method)
            => behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);

        internal static void StopCoroutines(MonoBehaviour owner) => Coroutines.RemoveAll(coroutine => ReferenceEquals(coroutine.Owner, owner));
    }
}
