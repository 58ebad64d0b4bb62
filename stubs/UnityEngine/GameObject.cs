// Stand-in for the Unity engine (UnityEngine.GameObject): a named holder of components with an
// active state and a transform hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        bool m_Active = true;
        internal bool m_Placeholder;
        internal bool m_Asset;

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is accepted here. Unity allows only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Activator.CreateInstance(typeof(Transform), true);
            transform.gameObject = this;
            m_Components.Add(transform);
            EngineLoop.Register(this);
            foreach (var type in components) AddComponent(type);
        }

        public bool activeSelf { get { return m_Active; } }
        public bool activeInHierarchy { get { return m_Active && !m_Destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            var before = HierarchyBehaviours(true).Where(b => b.isActiveAndEnabled).ToList();
            m_Active = value;
            var after = HierarchyBehaviours(true).Where(b => b.isActiveAndEnabled).ToList();
            foreach (var b in before.Except(after)) EngineLoop.Disabled(b);
            foreach (var b in HierarchyBehaviours(true)) if (b.gameObject.activeInHierarchy) EngineLoop.Awaken(b);
            foreach (var b in after.Except(before)) EngineLoop.Enabled(b);
        }

        internal IEnumerable<Behaviour> HierarchyBehaviours(bool includeInactive)
        {
            return GetComponentsInChildren<Behaviour>(includeInactive);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type) { return AddComponent(type, -1); }

        /// <summary>Adds the component; from a fill depth of 0 up, its empty serialized fields are filled (see Placeholders) before it wakes.</summary>
        internal Component AddComponent(Type type, int fillDepth)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(transform)) ReplaceTransform((Transform)Activator.CreateInstance(type, true));
                return transform;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            m_Components.Add(component);
            if (fillDepth >= 0) Placeholders.Fill(component, fillDepth);
            EngineLoop.Added(component);
            return component;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            var found = m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c));
            // A placeholder stands for art that would have held the component (see Placeholders).
            if (found == null && m_Placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !m_Destroyed) found = AddComponent(type, 0);
            return found;
        }
        public T[] GetComponents<T>() { return m_Components.Where(c => !c.m_Destroyed && c is T).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.m_Children.ToList()) Collect(child.gameObject, includeInactive, result);
        }

        /// <summary>
        /// Inactive objects are searched too. Unity's overload without includeInactive skips them.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            // The name must match exactly. Unity reads a '/' in the name as a path through the
            // hierarchy.
            return EngineLoop.FindObjects(typeof(GameObject)).Cast<GameObject>().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }
}
