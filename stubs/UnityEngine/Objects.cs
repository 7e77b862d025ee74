// Stand-in of the Unity engine (UnityEngine): objects, components and transforms, with Unity's behaviour for what the scripts call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // as in Unity, a destroyed object compares equal to null
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(source, parent, copies);
            copy.name = source.name + "(Clone)";
            foreach (Component component in copies.Values.OfType<Component>())
            {
                // links into the original's own hierarchy point to the copy's
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object linked && copies.TryGetValue(linked, out Object remapped))
                        {
                            field.SetValue(component, remapped);
                        }
                    }
                }
            }
            copy.transform.position = position;
            // The given rotation is stored as the local rotation here; Unity's Instantiate applies
            // it in world space, which gives a different result under a rotated parent.
            copy.transform.localRotation = rotation;
            return (T)copies[original];
        }

        static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
            copy.transform.parent = parent;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            foreach (Component component in source.components.Where(c => !(c is Transform)))
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour) behaviour.started = false;
                copy.components.Add(clone);
                copies[component] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                Copy(child.gameObject, copy.transform, copies);
            }
            return copy;
        }

        /// Destroys the object at the end of the frame, or after t seconds.
        public static void Destroy(Object obj, float t = 0)
        {
            if (obj != null) Player.dueDestroys.Add((obj, Time.time + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            ((target as GameObject) ?? ((Component)target).gameObject).keptOnLoad = true;
        }

        public static T[] FindObjectsOfType<T>()
        {
            return Player.scene.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, keptOnLoad;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Player.scene.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            // No Awake or OnEnable is called here; Unity calls Awake and OnEnable on a new
            // behaviour inside AddComponent when its object is active.
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        IEnumerable<GameObject> SelfAndChildren() => new[] { this }.Concat(transform.children.SelectMany(child => child.gameObject.SelfAndChildren()));

        IEnumerable<GameObject> SelfAndParents()
        {
            for (Transform at = transform; at != null; at = at.parent) yield return at.gameObject;
        }

        /// <summary>
        /// Inactive children are included here; Unity's GetComponentsInChildren without an argument
        /// leaves out components on inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => SelfAndChildren().SelectMany(go => go.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();
        public T[] GetComponentsInParent<T>() => SelfAndParents().SelectMany(go => go.GetComponents<T>()).ToArray();

        /// Calls the method of that name on every MonoBehaviour of the object that has one.
        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>()) behaviour.Call(methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        internal void Call(string method)
        {
            MethodInfo info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                info?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                // as Unity's console: the error is shown and the frame goes on
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                // Only the link changes, so the local values stay and the world position moves;
                // Unity's parent setter keeps the world position and adjusts the local values.
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        internal Vector3 lossyScale => parent == null ? localScale : Scale(parent.lossyScale, localScale, false);
        Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;

        static Vector3 Scale(Vector3 a, Vector3 b, bool divide) => divide ? new Vector3(a.x / b.x, a.y / b.y, a.z / b.z) : new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        /// World position: follows the parent's position, rotation and scale.
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * Scale(parent.lossyScale, localPosition, false);
            set => localPosition = parent == null ? value : Scale(parent.rotation.Inverse * (value - parent.position), parent.lossyScale, true);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    }
}
