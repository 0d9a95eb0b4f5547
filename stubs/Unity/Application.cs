// Stand-in for UnityEngine.Application, Screen and Cursor. The data folders are under the run's
// working directory unless the host sets them.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string _persistentDataPath;
        private static string _streamingAssetsPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static bool isPlaying => true;

        /// <summary>
        /// Unity's version is read-only and comes from the player settings. Here it starts at
        /// 1.0.0, and the host can set it.
        /// </summary>
        public static string version { get; set; } = "1.0.0";

        public static string persistentDataPath
        {
            get => _persistentDataPath ?? (_persistentDataPath = Folder("persistent"));
            set => _persistentDataPath = value;
        }

        public static string streamingAssetsPath
        {
            get => _streamingAssetsPath ?? (_streamingAssetsPath = Folder("StreamingAssets"));
            set => _streamingAssetsPath = value;
        }

        private static string Folder(string name)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), "run", name);
            Directory.CreateDirectory(path);
            return path;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers == null) return;
            foreach (LogCallback handler in handlers.GetInvocationList())
            {
                try { handler(condition, stackTrace, type); }
                catch (Exception e) { Console.WriteLine("Exception in a log handler: " + e.Message); }
            }
        }
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// Unity reports the real screen size. Here the size starts at 1920 by 1080, and the host
        /// can set it.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
