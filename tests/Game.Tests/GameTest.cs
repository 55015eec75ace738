using System;
using System.IO;
using Host;
using Solrovik;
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

        /// <summary>The round's time left, as if that much of it were still to run.</summary>
        protected static void SetRoundTimeLeft(float seconds)
            => typeof(GamePointsCounter).GetProperty(nameof(GamePointsCounter.TimeLeftTillRoundEnd)).SetValue(UnityEngine.Object.FindObjectOfType<GamePointsCounter>(), seconds);

        /// <summary>The flag taken by a team at once, as a finished capture leaves it.</summary>
        protected static void GiveFlag(Flag flag, int team)
        {
            foreach (var owner in new[] { "SetTemporaryFlagOwner", "SetTotalFlagOwner" })
                typeof(Flag).GetMethod(owner, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(flag, new object[] { team });
        }

        /// <summary>The local player put at a place at once, past his character controller.</summary>
        protected static void MovePlayer(UnityEngine.Vector3 position)
        {
            var body = NetworkGameController.LocalPlayerState.GetComponent<UnityEngine.CharacterController>();
            body.enabled = false;
            body.transform.position = position;
            body.enabled = true;
        }

        protected static string TextAt(string path)
            => Host.Game.Find(path).GetComponent<UnityEngine.UI.Text>()?.text ?? Host.Game.Find(path).GetComponent<TMPro.TMP_Text>().text;

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }
    }
}
