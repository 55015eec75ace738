// Stand-in for the engine's display and quality settings: a few quality levels and screen resolutions.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Quality levels are the six names below, starting at Good; Screen lists four fixed 60 Hz
    /// resolutions, starting at 1920 x 1080, unlike Unity, which reads project settings and the
    /// display.
    /// </summary>
    public enum QualityLevel
    {
        Fastest,
        Fast,
        Simple,
        Good,
        Beautiful,
        Fantastic
    }

    public static class QualitySettings
    {
        private static int _level = (int)QualityLevel.Good;

        public static string[] names => Enum.GetNames(typeof(QualityLevel));

        [Obsolete("Use GetQualityLevel and SetQualityLevel")]
        public static QualityLevel currentLevel => (QualityLevel)_level;

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => _level;

        public static void SetQualityLevel(int index) => _level = Mathf.Clamp(index, 0, names.Length - 1);

        internal static void Reset()
        {
            _level = (int)QualityLevel.Good;
            vSyncCount = 1;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static Resolution[] resolutions { get; } = new[] { (1280, 720), (1600, 900), (1920, 1080), (2560, 1440) }
            .Select(r => new Resolution { width = r.Item1, height = r.Item2, refreshRate = 60 }).ToArray();

        public static Resolution currentResolution { get; private set; } = resolutions[2];

        public static int width => currentResolution.width;

        public static int height => currentResolution.height;

        public static bool fullScreen { get; set; } = true;

        internal static void Reset() => SetResolution(resolutions[2].width, resolutions[2].height, true);

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            currentResolution = new Resolution { width = width, height = height, refreshRate = 60 };
            fullScreen = fullscreen;
        }
    }
}
