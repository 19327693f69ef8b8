// Stand-in for the Unity engine's object model (UnityEngine): objects, game objects, components,
// transforms and the frame loop. Nothing is drawn; the host runs frames through EngineLoop.RunFrame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private bool _destroyed;

        protected Object()
        {
            Live.Add(this);
        }

        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            // Destruction, OnDestroy included, happens at once here; Unity waits until the end of
            // the current frame.
            if (obj != null) obj.OnDestroyed();
        }

        internal virtual void OnDestroyed()
        {
            _destroyed = true;
            Live.Remove(this);
        }

        /// <summary>
        /// Does nothing in this stub; Unity moves the object into a scene that survives scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            if (!(original is GameObject source) || source == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var clone = new GameObject(source.name + "(Clone)");
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            // Only new components of the same types are added, with their fields at defaults and
            // no children copied; Unity copies field values and the whole hierarchy. Originals
            // that are not game objects throw here, while Unity can also clone a component.
            foreach (Component component in source.Components.Where(c => !(c is Transform)))
                clone.AddComponent(component.GetType());
            return clone as T;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;
        private bool _asset;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type type in components.Where(t => t != typeof(RectTransform)))
                AddComponent(type);
        }

        // How the host makes a loaded prefab asset: its components never wake and it is in no scene.
        public static GameObject LoadPrefab(string name, params Type[] components)
        {
            var prefab = new GameObject(name) { _asset = true };
            foreach (Type type in components)
                prefab.AddComponent(type);
            return prefab;
        }

        public Transform transform { get; }
        public Scene scene => new Scene(!_asset);
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            // Awake runs here even on an inactive object, and OnEnable and Start never run; Unity
            // waits until the object is active and calls those as well.
            if (!_asset) (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
        }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            foreach (Component component in Components.ToList())
                component.OnDestroyed();
            foreach (Transform child in transform.Children.ToList())
                child.gameObject.OnDestroyed();
            transform.SetParent(null, true);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            gameObject.Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        // The engine finds the message methods (Awake, Update, LateUpdate, OnDestroy) by name, private ones too.
        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, null);

        internal override void OnDestroyed()
        {
            Call("OnDestroy");
            base.OnDestroyed();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 position { get; set; }
        /// <summary>
        /// rotation and localRotation are separate values here; in Unity, setting one updates the
        /// other.
        /// </summary>
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Transform parent { get; private set; }

        // Positions are kept in world space, so worldPositionStays changes nothing here.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.Children.Remove(this);
            this.parent = parent;
            parent?.Children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Fixed at a sixtieth of a second in this stub; Unity measures the real frame time.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float unscaledDeltaTime => 1f / 60f;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    // The player loop: one call is one frame.
    public static class EngineLoop
    {
        public static void RunFrame()
        {
            Time.frameCount++;
            Input.BeginFrame();
            foreach (string message in new[] { "Update", "LateUpdate" })
                foreach (MonoBehaviour behaviour in Object.Live.OfType<MonoBehaviour>().ToList())
                    if (behaviour != null && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                        behaviour.Call(message);
            Input.EndFrame();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly bool _valid;

        internal Scene(bool valid)
        {
            _valid = valid;
        }

        public bool IsValid() => _valid;
    }
}
