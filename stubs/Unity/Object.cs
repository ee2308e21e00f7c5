// Stand-in for Unity's engine core (UnityEngine.Object, GameObject, Component, Transform): a plain
// object graph with Unity's null-on-destroy and lifecycle rules, not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }

    public enum FindObjectsSortMode { None, InstanceID }

#pragma warning disable CS0660, CS0661 // equality stays by reference; only null comparison follows Unity
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; } = "";

        public static bool operator ==(Object? a, Object? b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);

        public static bool operator !=(Object? a, Object? b) => !(a == b);

        private static bool IsNull(Object? o) => o is null || o.destroyed;

        /// <summary>
        /// Destruction takes effect at once here, for the object's children and components too.
        /// Unity delays it until after the current frame's Update loop. Unity also refuses to
        /// destroy a Transform and logs an error, while this stub still marks one destroyed.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList())
                    Destroy(child.gameObject);
                foreach (Component c in go.components)
                    c.destroyed = true;
                GameObject.All.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        /// <summary>The live components of type T; inactive objects only with Include.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => GameObject.All.Where(go => findObjectsInactive == FindObjectsInactive.Include || go.activeInHierarchy)
                .SelectMany(go => go.components).OfType<T>().ToArray();
    }
#pragma warning restore CS0660, CS0661

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new();
        internal readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            scene = SceneManager.GetActiveScene();
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            All.Add(this);
        }

        public Transform transform { get; }

        public Scene scene { get; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes in this stub. In Unity, activating an object runs Awake on
        /// components that have not yet woken and OnEnable on enabled behaviours, and deactivating
        /// it runs OnDisable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>As in Unity, Awake runs at once when the object is active.</summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
                behaviour.Wake();
            return component;
        }

        public T? GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T? GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();

        public T? GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform? t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T? found = t.GetComponent<T>();
                    if (found != null)
                        return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
                return;
            found.AddRange(t.GetComponents<T>());
            foreach (Transform child in t.children)
                Collect(child, includeInactive, found);
        }
    }

    public class Transform : Component
    {
        private Transform? _parent;
        internal readonly List<Transform> children = new();

        public Transform? parent
        {
            get => _parent;
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
            }
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Here this is a plain flag. In Unity, setting it on a MonoBehaviour also calls OnEnable
        /// or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    /// <summary>Awake, Start, Update and LateUpdate are found by name, private ones included, as Unity does.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        internal void Wake()
        {
            awoken = true;
            Call("Awake");
        }

        internal void Call(string message)
            => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; set; }
    }

    public static class SceneManager
    {
        private static Scene _active = new() { name = "SampleScene" };

        public static Scene GetActiveScene() => _active;

        /// <summary>Host's part: the scene that objects made from now on belong to.</summary>
        public static void LoadScene(string sceneName) => _active = new Scene { name = sceneName };
    }
}
