// The start: does the host's part that Unity's scene files do. It registers the scenes, loads the
// boot scene (ControlScene) with the services on one DontDestroyOnLoad object, starts the board
// stand-in and runs the frame loop, printing the log.
using System;
using System.Globalization;
using Control;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        /// <summary>Registers the scenes the app loads by name, the boot scene first.</summary>
        public static void RegisterScenes()
        {
            Engine.RegisterScene(SceneNames.Control, BuildControlScene);
            Engine.RegisterScene(SceneNames.MainMenu, () => new GameObject("MainMenu"));
        }

        /// <summary>The boot scene: the services kept across scene loads on Controller's object.</summary>
        public static void BuildControlScene()
        {
            GameObject control = new GameObject("Control");
            control.AddComponent<Controller>();
            control.AddComponent<QTCommunication>();
            control.AddComponent<Movement>();
            control.AddComponent<ResourceLoader>();
        }

        /// <summary>Loads the boot scene; the first frame builds it.</summary>
        public static void Boot()
        {
            RegisterScenes();
            SceneManager.LoadScene(SceneNames.Control);
        }

        /// <summary>Arguments: [seconds to run, 0 = until Ctrl+C] [board samples CSV].</summary>
        public static void Main(string[] args)
        {
            float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 0f;
            bool stop = false;
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop = true; };
            using (BoardService.Board board = args.Length > 1 ? BoardService.Board.FromCsv(args[1]) : new BoardService.Board())
            {
                board.Start();
                Boot();
                float end = Time.realtimeSinceStartup + seconds;
                while (!stop && (seconds <= 0f || Time.realtimeSinceStartup < end))
                {
                    Engine.Step();
                }
                Engine.Quit();
            }
        }
    }
}
