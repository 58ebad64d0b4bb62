// Part of the Unity engine stand-in, not a Unity type: what a scene or prefab file would have given.
// There are no scene files, so a set-up builds its objects here: the serialized fields (public or
// [SerializeField]) that a scene would fill are filled as Unity's loader leaves them: a blank object
// for an engine object, empty lists and arrays, "" for strings and new [Serializable] objects. A
// placeholder object answers GetComponent for a concrete component type that it lacks with a blank
// one, as the art it stands for would have held it. A field whose name says prefab gets an inactive
// object kept out of the scenes, as a prefab asset is.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Placeholders
    {
        const int MaxDepth = 3;

        /// <summary>An inactive object named name, with a T whose serialized fields are filled; SetActive(true) wakes it.</summary>
        public static T Create<T>(string name, Transform parent = null) where T : Component
        {
            return (T)Create(typeof(T), name, parent);
        }

        /// <summary>An inactive object named name, with a component of the type whose serialized fields are filled.</summary>
        public static Component Create(Type type, string name, Transform parent = null)
        {
            var go = Blank(name, parent);
            go.SetActive(false);
            return go.AddComponent(type, 0);
        }

        /// <summary>A prefab asset: an inactive object out of the scene, with a filled T; its copies are active.</summary>
        public static T Prefab<T>(string name) where T : Component
        {
            var component = Create<T>(name);
            component.gameObject.m_Asset = true;
            Object.DontDestroyOnLoad(component.gameObject);
            return component;
        }

        /// <summary>A blank placeholder object.</summary>
        public static GameObject Blank(string name, Transform parent = null)
        {
            var go = new GameObject(name) { m_Placeholder = true };
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        internal static void Fill(object target, int depth)
        {
            if (depth >= MaxDepth) return;
            var owner = target as Component;
            for (var type = target.GetType(); type != null && type.Assembly != typeof(Object).Assembly && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) continue;
                    if (field.GetValue(target) != null || field.FieldType.IsValueType) continue;
                    var value = BlankValue(field.FieldType, field.Name, owner, depth);
                    if (value != null) field.SetValue(target, value);
                }
            }
        }

        static object BlankValue(Type type, string name, Component owner, int depth)
        {
            if (type == typeof(string)) return "";
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface) return null;
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) return Activator.CreateInstance(type);
            // A prefab is an asset out of the scene: an inactive object that nothing parents.
            var prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            var parent = owner != null && !prefab ? owner.transform : null;
            if (typeof(GameObject) == type) return prefab ? Inactive(Blank(name)) : Blank(name, parent);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || depth >= MaxDepth) return null;
                // A reference to one of the game's singletons points at the one that runs.
                if (IsSingleton(type)) return Object.FindObjectsOfType(type).FirstOrDefault();
                var go = Blank(name, parent);
                if (prefab) Inactive(go);
                return go.AddComponent(type, depth + 1);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                var asset = (Object)(type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type));
                asset.name = name;
                return asset;
            }
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && depth < MaxDepth && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var value = Activator.CreateInstance(type);
                Fill(value, depth + 1);
                return value;
            }
            return null;
        }

        static GameObject Inactive(GameObject go)
        {
            go.SetActive(false);
            go.m_Asset = true;
            Object.DontDestroyOnLoad(go);
            return go;
        }

        static bool IsSingleton(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.IsGenericType && t.Name.StartsWith("SingletonMonoBehaviour", StringComparison.Ordinal)) return true;
            return false;
        }
    }
}
