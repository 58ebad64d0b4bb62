// The start: plays the engine's part for the game. It starts the stand-in servers (unless --no-servers),
// registers each scene's set-up, builds the boot objects that a boot scene would hold and runs the frame loop,
// reading typed lines between frames (see Commands).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Audio;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (!args.Contains("--no-servers"))
            {
                StartServers();
            }
            RegisterScenes();
            Boot();
            var lines = new BlockingCollection<string>();
            Task.Run(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
            });
            var commands = new Commands();
            while (!commands.Quit)
            {
                EngineLoop.Step();
                string line;
                while (!commands.Waiting && lines.TryTake(out line)) commands.Run(line);
                Thread.Sleep(10);
            }
            return 0;
        }

        static void StartServers()
        {
            try
            {
                Servers.ServersApp.Build(new string[0]).StartAsync().GetAwaiter().GetResult();
                Console.WriteLine("Stand-in servers on " + Servers.ServersApp.DefaultUrl);
            }
            catch (Exception e)
            {
                Console.WriteLine("Stand-in servers not started here (" + e.GetBaseException().Message + "); using the running ones.");
            }
        }

        /// <summary>Each scene that the game loads by name, with its set-up.</summary>
        public static void RegisterScenes()
        {
            SceneManager.RegisterSetup("MetaGame", MetaGameScene.Setup);
            SceneManager.RegisterSetup("Battle", () => Debug.LogError("The Battle scene has no set-up yet."));
        }

        /// <summary>The objects that the boot scene holds, kept across scenes; App logs in at its Start.</summary>
        public static void Boot()
        {
            var boot = new GameObject("Boot");
            Object.DontDestroyOnLoad(boot);
            boot.AddComponent<Canvas>();
            Add<Cache>(boot);
            Add<Player>(boot);
            Add<Balance>(boot);
            Add<LocalizedStrings>(boot);
            Add<ServerTimer>(boot);
            Add<Analytics>(boot);
            Add<AudioService>(boot);
            Add<GameService>(boot);
            Add<LoginService>(boot);
            Add<BattleService>(boot);
            Add<HelpshiftService>(boot);
            Add<FacebookAdapter>(boot);
            Add<WindowManager>(boot);
            Add<MessagePool>(boot);
            Add<WaitingHaze>(boot);
            Add<LoadingWindow>(boot);
            Add<Loader>(boot);
            Add<App>(boot);
        }

        static T Add<T>(GameObject parent) where T : Component
        {
            var component = Placeholders.Create<T>(typeof(T).Name, parent.transform);
            component.gameObject.SetActive(true);
            return component;
        }
    }
}
