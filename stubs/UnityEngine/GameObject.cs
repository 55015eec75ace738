// Stand-in for UnityEngine.GameObject: components, active state, tag, layer and lookups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool inWorld;
        [NonSerialized] internal bool keptOnLoad;
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            inWorld = !Engine.MakingAssets;
            if (inWorld)
                Engine.Register(this);
            var transformType = components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform);
            AddComponent(transformType);
            foreach (var type in components.Where(t => t != transformType))
                AddComponent(type);
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && inWorld && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Active here and in every parent, whether in the world or in an asset.</summary>
        internal bool ActiveInTree => _activeSelf && (transform.parent == null || transform.parent.gameObject.ActiveInTree);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (value == _activeSelf)
                return;
            var wasActive = activeInHierarchy;
            _activeSelf = value;
            if (!wasActive && activeInHierarchy)
                Engine.Activate(this);
            else if (wasActive && !activeInHierarchy)
                Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            if (component is Transform && components.Count > 0)
                throw new InvalidOperationException("A GameObject has one Transform.");
            components.Add(component);
            if (activeInHierarchy)
                Engine.Activate(this);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
            => Engine.Hierarchy(this).Where(go => includeInactive || go.ActiveInTree).SelectMany(go => go.components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (t.gameObject.ActiveInTree && t.gameObject.TryGetComponent(out T found))
                    return found;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (var t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.ActiveInTree)
                    found.AddRange(t.gameObject.GetComponents<T>());
            }
            return found.ToArray();
        }

        public void SendMessage(string methodName, object value = null)
        {
            foreach (var component in components.ToArray())
                Engine.Send(component, methodName, value);
        }

        /// <summary>Finds an active object by name, or by a path of names from a root ("Canvas/Quit").</summary>
        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split('/');
            foreach (var root in Engine.Roots().Where(r => r.activeInHierarchy && r.name == parts[0]))
            {
                var found = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                if (found != null && found.gameObject.activeInHierarchy)
                    return found.gameObject;
            }
            if (parts.Length == 1)
                return Engine.Roots().SelectMany(Engine.Hierarchy).FirstOrDefault(go => go.activeInHierarchy && go.name == name);
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        public static GameObject[] FindGameObjectsWithTag(string tag)
            => Engine.Roots().SelectMany(Engine.Hierarchy).Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
    }
}
