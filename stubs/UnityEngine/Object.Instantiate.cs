// Part of the Unity engine stand-in: Object.Instantiate. As in Unity, a copy takes the serialized
// fields (public or [SerializeField], not delegates) of the original; references to objects inside
// the copied tree point at their copies, and arrays, lists and [Serializable] classes are copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        const int MaxCopyDepth = 10;

        public static Object Instantiate(Object original) { return Clone(original); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original); }

        static Object Clone(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (go != null) return GameObject.CloneTree(go)[original];
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            CopyFields(from, to, map, 0);
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            for (var type = from.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var engine = type.Assembly == typeof(Object).Assembly;
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (engine && (field.Name == "m_Destroyed" || field.Name == "m_Parent" || field.Name == "<gameObject>k__BackingField")) continue;
                    if (!engine && !field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) continue;
                    object copy;
                    if (TryCopyValue(field.GetValue(from), field.FieldType, map, depth, engine, out copy)) field.SetValue(to, copy);
                }
            }
        }

        /// <summary>The copy of one serialized value; false when Unity would not serialize a field of that type.</summary>
        static bool TryCopyValue(object value, Type type, Dictionary<Object, Object> map, int depth, bool engine, out object copy)
        {
            copy = value;
            if (typeof(Delegate).IsAssignableFrom(type)) return engine;
            // A null [Serializable] class field stays null in the copy here, while Unity's
            // serializer, without [SerializeReference], gives the copy a new instance.
            if (value == null || type.IsValueType || type == typeof(string)) return true;
            var obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                if (map.TryGetValue(obj, out mapped)) copy = mapped;
                return true;
            }
            if (depth >= MaxCopyDepth) return engine;
            if (type.IsArray)
            {
                var source = (Array)value;
                var array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (var i = 0; i < source.Length; i++)
                {
                    object element;
                    if (TryCopyValue(source.GetValue(i), type.GetElementType(), map, depth + 1, engine, out element)) array.SetValue(element, i);
                }
                copy = array;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var elementType = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    object element;
                    list.Add(TryCopyValue(item, elementType, map, depth + 1, engine, out element) ? element : null);
                }
                copy = list;
                return true;
            }
            if (IsSerializableClass(value.GetType()))
            {
                var target = value.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(value.GetType(), true)
                    : RuntimeHelpers.GetUninitializedObject(value.GetType());
                CopyFields(value, target, map, depth + 1);
                copy = target;
                return true;
            }
            return engine;
        }

        static bool IsSerializableClass(Type type)
        {
            var assembly = type.Assembly.GetName().Name;
            return type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && !assembly.StartsWith("System") && !assembly.StartsWith("Newtonsoft");
        }
    }
}
