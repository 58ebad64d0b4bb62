using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>Starts the game as the host does, against the stand-in servers, with its own data folder.</summary>
    static class GameRun
    {
        /// <summary>Ends any earlier run, then boots the game; a new data folder unless keepData.</summary>
        public static void Boot(bool keepData = false)
        {
            GameService.ServerUrl = StandInServer.Start();
            End();
            if (!keepData)
                Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
            Host.Program.RegisterScenes();
            Host.Program.Boot();
        }

        /// <summary>Boots the game and runs frames until the meta game shows its pages.</summary>
        public static Pages StartToMetaGame(bool keepData = false)
        {
            Boot(keepData);
            Assert(EngineLoop.RunUntil(() => Pages.DoesInstanceExist() && Pages.Instance.AllPages.Count == 4 && !LoadingWindow.Instance.loadingText.gameObject.activeSelf, 20f), "the meta game did not load");
            return Pages.Instance;
        }

        /// <summary>Destroys every object, the kept ones too, as quitting the game does.</summary>
        public static void End()
        {
            foreach (var go in Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.transform.parent == null).ToList())
                Object.DestroyImmediate(go);
        }

        static void Assert(bool condition, string message)
        {
            if (!condition) throw new Xunit.Sdk.XunitException(message);
        }
    }
}
