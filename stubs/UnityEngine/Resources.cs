// Part of the Unity engine stand-in: UnityEngine.Resources. There are no asset files, so a path
// gives a blank object of the asked type, named after the path's last part; the same path and type
// give the same object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<KeyValuePair<string, Type>, Object> s_Loaded = new Dictionary<KeyValuePair<string, Type>, Object>();

        public static T Load<T>(string path) where T : Object
        {
            var key = new KeyValuePair<string, Type>(path, typeof(T));
            Object asset;
            if (s_Loaded.TryGetValue(key, out asset) && asset != null) return (T)asset;
            var name = path.Substring(path.LastIndexOf('/') + 1);
            if (typeof(T) == typeof(GameObject) || typeof(Component).IsAssignableFrom(typeof(T)))
            {
                // A prefab asset stays out of the scene: inactive and kept across loads.
                var go = new GameObject(name);
                go.SetActive(false);
                go.m_Asset = true;
                Object.DontDestroyOnLoad(go);
                asset = typeof(T) == typeof(GameObject) ? (Object)go : go.GetComponent(typeof(T)) ?? go.AddComponent(typeof(T));
            }
            else
            {
                asset = (Object)Activator.CreateInstance(typeof(T), true);
                asset.name = name;
            }
            s_Loaded[key] = asset;
            return (T)asset;
        }
    
        /// <summary>Every live object of the type, inactive ones included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<T>(EngineLoop.FindAll(typeof(T))));
        }
    }
}
