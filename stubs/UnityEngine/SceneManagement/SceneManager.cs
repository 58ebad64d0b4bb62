// Part of the Unity engine stand-in: UnityEngine.SceneManagement.SceneManager. Scenes are not files:
// the start registers a set-up for each scene name (the build index is the order of registration),
// and loading a scene removes the objects of the previous one that aren't kept with
// DontDestroyOnLoad, runs that set-up and raises sceneLoaded.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Action>> s_Setups = new List<KeyValuePair<string, Action>>();
        static Scene s_Active = new Scene("", -1);

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Not Unity's: gives the set-up that builds the scene of that name; a second call replaces it.</summary>
        public static void RegisterSetup(string sceneName, Action setup)
        {
            var index = IndexOf(sceneName);
            if (index < 0) s_Setups.Add(new KeyValuePair<string, Action>(sceneName, setup));
            else s_Setups[index] = new KeyValuePair<string, Action>(sceneName, setup);
        }

        public static Scene GetActiveScene() { return s_Active; }

        public static void LoadScene(string sceneName)
        {
            var index = IndexOf(sceneName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            Load(index);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_Setups.Count)
            {
                Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex + ".");
                return;
            }
            Load(sceneBuildIndex);
        }

        /// <summary>Loads the scene at once; the operation it returns is already done.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            return new AsyncOperation { isDone = true };
        }

        static int IndexOf(string sceneName)
        {
            return s_Setups.FindIndex(s => s.Key == sceneName);
        }

        static void Load(int index)
        {
            EngineLoop.UnloadScene();
            s_Active = new Scene(s_Setups[index].Key, index);
            s_Setups[index].Value();
            var handler = sceneLoaded;
            if (handler != null) handler(s_Active, LoadSceneMode.Single);
        }
    }
}
