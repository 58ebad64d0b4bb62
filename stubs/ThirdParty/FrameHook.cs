// Part of the outside libraries' stand-ins, not a library type: a hidden object kept across scenes
// whose Update runs, on the engine's main thread, the work that the stand-ins hand it (Spine's
// playing tracks, finished HTTP requests, the store's answers).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace ThirdParty
{
    internal sealed class FrameHook : MonoBehaviour
    {
        static FrameHook s_Instance;
        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        static readonly List<Func<bool>> s_Tickers = new List<Func<bool>>();

        /// <summary>Creates the hidden object if there is none; call it on the main thread.</summary>
        internal static void Ensure()
        {
            if (s_Instance != null) return;
            var go = new GameObject("ThirdParty stand-ins") { hideFlags = HideFlags.HideAndDontSave };
            DontDestroyOnLoad(go);
            s_Instance = go.AddComponent<FrameHook>();
        }

        /// <summary>Runs the action in the next Update; may be called from any thread.</summary>
        internal static void Post(Action action)
        {
            s_Posted.Enqueue(action);
        }

        /// <summary>Runs the ticker every Update until it returns false; call it on the main thread.</summary>
        internal static void Tick(Func<bool> ticker)
        {
            Ensure();
            s_Tickers.Add(ticker);
        }

        void Update()
        {
            Action action;
            var count = s_Posted.Count;
            while (count-- > 0 && s_Posted.TryDequeue(out action)) Run(() => action());
            foreach (var ticker in s_Tickers.ToArray())
            {
                var keep = true;
                Run(() => keep = ticker());
                if (!keep) s_Tickers.Remove(ticker);
            }
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
