// A stand-in for the Unity engine (no engine on these machines): the object model. Objects that
// were destroyed compare equal to null; GameObjects hold components and an active state;
// MonoBehaviours receive their messages through EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None, HideAndDontSave }

    public enum FindObjectsInactive { Exclude, Include }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad }

    /// <summary>Marks a static method that EngineLoop.RunInitializeMethods calls after the scene is loaded.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }

        internal RuntimeInitializeLoadType loadType { get; }
    }

    public class Object
    {
        private string _name = string.Empty;
        internal bool Destroyed;

        public virtual string name { get => _name; set => _name = value ?? string.Empty; }
        public HideFlags hideFlags { get; set; }

        /// <summary>A destroyed object equals null, as the client's null checks after Destroy expect.</summary>
        public static bool operator ==(Object x, Object y)
        {
            if (x is null) return !IsLive(y);
            if (y is null) return !IsLive(x);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => IsLive(exists);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && !IsLive(this);
        public override int GetHashCode() => base.GetHashCode();

        internal static bool IsLive(Object o) => o is not null && !o.Destroyed;

        /// <summary>Takes effect at the end of the current frame.</summary>
        public static void Destroy(Object obj) => EngineLoop.QueueDestroy(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (IsLive(obj)) obj.DestroyNow();
        }

        /// <summary>The stand-in loads one scene and never unloads it, so every object already survives.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            T[] found = FindObjectsByType<T>(FindObjectsInactive.Exclude);
            return found.Length > 0 ? found[0] : null;
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in EngineLoop.Objects)
            {
                if (go.Destroyed || (findObjectsInactive == FindObjectsInactive.Exclude && !go.activeInHierarchy)) continue;
                // Only components are gathered here, so FindObjectsByType<GameObject> gives an
                // empty array and FindAnyObjectByType<GameObject> gives null. Unity returns the
                // GameObjects themselves.
                foreach (Component component in go.Components)
                {
                    if (!component.Destroyed && component is T match) found.Add(match);
                }
            }
            return found.ToArray();
        }

        /// <summary>The copy keeps the original's local pose under the new parent.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Clone(original, parent, (position, rotation));

        private static Object Clone(Object original, Transform parent, (Vector3 position, Quaternion rotation)? pose)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // An asset such as a ScriptableObject is copied field by field and keeps its name
                // here. Unity appends "(Clone)" to the copy's name.
                return original.CloneAsset();
            }

            var map = new Dictionary<Object, Object>();
            GameObject copy = source.CloneTree(map, true);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            if (pose != null)
            {
                copy.transform.position = pose.Value.position;
                copy.transform.rotation = pose.Value.rotation;
            }
            foreach (Object clone in map.Values)
            {
                if (clone is Component component) component.RemapReferences(map);
            }
            copy.SetActive(source.activeSelf);
            return map[original];
        }

        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.Destroyed = false;
            return copy;
        }

        internal virtual void DestroyNow() => Destroyed = true;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Components.Add(transform);
            EngineLoop.Objects.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !Destroyed && _activeSelf && (transform.Parent == null || transform.Parent.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }
        public string tag { get; set; } = "Untagged";

        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineLoop.Objects)
            {
                // The name is compared whole here, whereas Unity's GameObject.Find reads a name
                // containing '/' as a path through the hierarchy.
                if (go.activeInHierarchy && go.name == name) return go;
            }
            return null;
        }

        /// <summary>A unit primitive with its mesh, a renderer with the default material and the matching collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Mesh mesh = Mesh.Primitive(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Plane: go.AddComponent<MeshCollider>().sharedMesh = mesh; break;
                default: go.AddComponent<CapsuleCollider>(); break;
            }
            return go;
        }

        public void SetActive(bool value)
        {
            if (value == _activeSelf) return;
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            ActivationChanged(wasActive);
        }

        /// <summary>
        /// Adding a Transform kind (RectTransform) replaces the object's Transform and keeps its place
        /// in the hierarchy; any other component gets Awake and OnEnable at once when the object is active.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            if (typeof(Transform).IsAssignableFrom(typeof(T)))
            {
                if (transform is T existing) return existing;
                var replacement = (Transform)Activator.CreateInstance(typeof(T), true);
                replacement.gameObject = this;
                replacement.TakeOver(transform);
                transform.Destroyed = true;
                Components[0] = replacement;
                transform = replacement;
                return (T)(Component)replacement;
            }

            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in Components)
            {
                if (!component.Destroyed && component is T match) return match;
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        /// <summary>Depth first from this object; inactive objects and their children only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive || activeInHierarchy, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool parentVisible, bool includeInactive, List<T> found)
        {
            if (!parentVisible || (!includeInactive && !go._activeSelf)) return;
            foreach (Component component in go.Components)
            {
                if (!component.Destroyed && component is T match) found.Add(match);
            }
            foreach (Transform child in go.transform.Children)
            {
                Collect(child.gameObject, true, includeInactive, found);
            }
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
            component.AddRequiredComponents();
            if (component is Behaviour behaviour) EngineLoop.Behaviours.Add(behaviour);
            if (component is MonoBehaviour mono && activeInHierarchy) mono.Activate();
        }

        internal void ActivationChanged(bool wasActive)
        {
            if (activeInHierarchy != wasActive) Propagate(!wasActive);
        }

        private void Propagate(bool active)
        {
            foreach (Component component in Components.ToArray())
            {
                if (component is MonoBehaviour mono && !mono.Destroyed)
                {
                    if (active) mono.Activate();
                    else mono.Deactivate();
                }
            }
            foreach (Transform child in transform.Children.ToArray())
            {
                if (child.gameObject._activeSelf) child.gameObject.Propagate(active);
            }
        }

        /// <summary>OnDisable while active, then OnDestroy, children first; the object leaves its parent.</summary>
        internal override void DestroyNow()
        {
            if (Destroyed) return;
            if (activeInHierarchy) Propagate(false);
            DestroyTree();
            transform.Detach();
        }

        private void DestroyTree()
        {
            foreach (Transform child in transform.Children.ToArray())
            {
                child.gameObject.DestroyTree();
            }
            foreach (Component component in Components.ToArray())
            {
                if (component is MonoBehaviour mono && mono.Awoken) EngineLoop.Send(mono, "OnDestroy");
                component.Destroyed = true;
            }
            Destroyed = true;
        }

        /// <summary>Copies this object, its components and children; the copy starts inactive when it is the root.</summary>
        internal GameObject CloneTree(Dictionary<Object, Object> map, bool root)
        {
            var copy = new GameObject(name) { isStatic = isStatic, tag = tag, _activeSelf = !root && _activeSelf };
            map[this] = copy;
            if (transform is RectTransform) copy.AddComponent<RectTransform>();
            transform.CopyPoseTo(copy.transform);
            map[transform] = copy.transform;
            foreach (Component component in Components)
            {
                if (component is Transform || component.Destroyed) continue;
                Component clone = component.CloneComponent();
                copy.Components.Add(clone);
                clone.gameObject = copy;
                if (clone is Behaviour behaviour) EngineLoop.Behaviours.Add(behaviour);
                map[component] = clone;
            }
            foreach (Transform child in transform.Children)
            {
                child.gameObject.CloneTree(map, false).transform.SetParent(copy.transform, false);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.Parent)
            {
                // Inactive objects in the parent chain are searched too here, whereas Unity's
                // parameterless GetComponentInParent skips components on inactive GameObjects.
                T found = current.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>Components that need another on the same object (a particle system its renderer) add it here.</summary>
        internal virtual void AddRequiredComponents() { }

        internal Component CloneComponent()
        {
            // MemberwiseClone copies every field, private and non-serialized ones included, and
            // shares reference-typed values such as lists with the original. Unity's Instantiate
            // copies only serialized fields, leaving others at their initial values, and gives
            // serialized lists their own copies.
            var copy = (Component)MemberwiseClone();
            copy.Destroyed = false;
            if (copy is MonoBehaviour mono) mono.Awoken = false;
            return copy;
        }

        /// <summary>Points the copy's object fields at the copies of objects inside the cloned hierarchy.</summary>
        internal void RemapReferences(Dictionary<Object, Object> map)
        {
            for (Type type = GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields typed directly as an Object are remapped here. A reference held
                    // in an array or list still points into the original hierarchy, whereas Unity
                    // remaps those too.
                    if (typeof(Object).IsAssignableFrom(field.FieldType) && field.GetValue(this) is Object target && map.TryGetValue(target, out Object copy))
                    {
                        field.SetValue(this, copy);
                    }
                }
            }
        }

        internal override void DestroyNow()
        {
            // Destroying a Transform is silently ignored here, while Unity also refuses but logs
            // an error.
            if (Destroyed || this is Transform) return;
            if (this is MonoBehaviour mono && mono.Awoken)
            {
                if (mono.enabled && gameObject.activeInHierarchy) mono.Deactivate();
                EngineLoop.Send(mono, "OnDestroy");
            }
            Destroyed = true;
            gameObject.Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        /// <summary>Switching an awake MonoBehaviour on an active object sends OnEnable or OnDisable.</summary>
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mono && mono.Awoken && gameObject.activeInHierarchy)
                {
                    EngineLoop.Send(mono, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken;

        /// <summary>Runs the routine at once up to its first yield; EngineLoop resumes it in later frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);

        internal void Activate()
        {
            if (!Awoken)
            {
                Awoken = true;
                EngineLoop.Send(this, "Awake");
            }
            if (enabled && !Destroyed && gameObject.activeInHierarchy) EngineLoop.Send(this, "OnEnable");
        }

        /// <summary>Deactivating the object ends the coroutines it runs, as in the engine.</summary>
        internal void Deactivate()
        {
            if (Awoken && enabled) EngineLoop.Send(this, "OnDisable");
            EngineLoop.StopCoroutines(this);
        }
    }

    public class ScriptableObject : Object { }
}
