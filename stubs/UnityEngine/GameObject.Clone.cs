// Part of the Unity engine stand-in: the copy of a GameObject tree that Object.Instantiate makes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject
    {
        /// <summary>
        /// Copies the tree under original (objects, components, children) into the scene, then
        /// sends Awake and OnEnable as AddComponent does. Returns each original object with its copy.
        /// </summary>
        internal static Dictionary<Object, Object> CloneTree(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var clones = new List<GameObject>();
            var root = CloneObjects(original, map, clones);
            root.name = original.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            foreach (var clone in clones)
                foreach (var component in clone.m_Components.ToList())
                    if (!component.m_Destroyed) EngineLoop.Added(component);
            return map;
        }

        static GameObject CloneObjects(GameObject original, Dictionary<Object, Object> map, List<GameObject> clones)
        {
            var clone = new GameObject(original.name);
            clone.tag = original.tag;
            clone.layer = original.layer;
            clone.hideFlags = original.hideFlags;
            // An asset waits inactive out of the scene; its copy is an active object of the scene.
            clone.m_Active = original.m_Active || original.m_Asset;
            clone.m_Placeholder = original.m_Placeholder;
            map[original] = clone;
            clones.Add(clone);
            foreach (var component in original.m_Components.Where(c => !c.m_Destroyed))
            {
                if (component is Transform)
                {
                    if (component.GetType() != typeof(Transform))
                        clone.ReplaceTransform((Transform)Activator.CreateInstance(component.GetType(), true));
                    map[component] = clone.transform;
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.gameObject = clone;
                clone.m_Components.Add(copy);
                map[component] = copy;
            }
            foreach (var child in original.transform.m_Children.ToList())
                CloneObjects(child.gameObject, map, clones).transform.SetParent(clone.transform, false);
            return clone;
        }

        /// <summary>Puts a transform of another kind (a RectTransform) in place of this object's transform.</summary>
        internal void ReplaceTransform(Transform replacement)
        {
            var old = transform;
            replacement.gameObject = this;
            m_Components[m_Components.IndexOf(old)] = replacement;
            transform = replacement;
            replacement.SetParent(old.parent, false);
            old.SetParent(null, false);
            foreach (var child in old.m_Children.ToList()) child.SetParent(replacement, false);
        }
    }
}
