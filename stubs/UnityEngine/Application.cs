// Stand-in for UnityEngine.Application and UnityEngine.Debug: quitting, data path and the log (printed to the console).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying => true;

        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("GAME_DATA")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".solrovik", "data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Unlike Unity's, this quit only sends OnApplicationQuit and sets Engine.IsQuitting, and
        /// the program keeps running.
        /// </summary>
        public static void Quit() => Engine.Quit();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);

        public static void DrawRay(Vector3 start, Vector3 direction, Color color, float duration = 0f)
        {
        }
    }
}
