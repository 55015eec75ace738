using System;
using System.IO;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Starts the game as the host does, with its saved preferences and data in a folder of its own.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "solrovik-tests", Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Environment.SetEnvironmentVariable("GAME_PREFS", Path.Combine(_folder, "prefs.json"));
            Environment.SetEnvironmentVariable("GAME_DATA", Path.Combine(_folder, "data"));
            Game = new Host.Game(Output);
            Game.Start();
        }

        protected StringWriter Output { get; } = new StringWriter();

        protected Host.Game Game { get; }

        /// <summary>Runs the start until the main menu stands.</summary>
        protected void ReachMainMenu() => Game.Execute("frames 20");

        protected static string TextAt(string path)
            => Host.Game.Find(path).GetComponent<UnityEngine.UI.Text>()?.text ?? Host.Game.Find(path).GetComponent<TMPro.TMP_Text>().text;

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }
    }
}
