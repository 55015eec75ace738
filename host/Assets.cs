using System.Linq;
using Solrovik;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The project's assets that scenes point at: prefabs, the mixer, music and data assets.
    /// </summary>
    public sealed class Assets
    {
        public Assets()
        {
            Engine.MakingAssets = true;
            Players = new[] { "Johnson", "Alice", "Margo", "Michael" }.Select(name => new GameObject(name)).ToArray();
            RoomRow = Build.Object("RoomRow", null, typeof(RectTransform), typeof(Image), typeof(Button));
            foreach (var column in new[] { "Index", "Name", "Map", "Wave", "Players", "Region" })
                Build.Text(column, RoomRow.transform);
            Build.Object("Lock", RoomRow.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>().enabled = false;
            Engine.MakingAssets = false;
            Resources.Register(nameof(NetworkPrefabsHolder), ScriptableObject.CreateInstance<NetworkPrefabsHolder>().Set("_networkPrefabs", Players));
        }

        public GameObject[] Players { get; }

        /// <summary>A row of the rooms list: six texts and the password lock.</summary>
        public GameObject RoomRow { get; }

        public AudioMixer Mixer { get; } = new AudioMixer { name = "Mixer" };

        /// <summary>Menu music: three tracks of 30, 40 and 50 seconds.</summary>
        public AudioClip[] Music { get; } = new[] { 30, 40, 50 }.Select((seconds, i) => AudioClip.Create($"Track{i + 1}", seconds * 44100, 2, 44100, false)).ToArray();

        public DifficultyData[] Difficulties { get; } = new (string name, sbyte percent)[] { ("Easy", -25), ("Normal", 0), ("Hard", 25) }
            .Select(d => Difficulty(d.name, d.percent)).ToArray();

        private static DifficultyData Difficulty(string name, sbyte percent)
        {
            var data = ScriptableObject.CreateInstance<DifficultyData>();
            data.name = data.difficultyName = name;
            data.percentageOfEnemiesHealth = data.percentageOfEnemiesArmor = data.percentageOfEnemiesDamage = percent;
            return data;
        }
    }
}
