using Solrovik;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The scenes, built as their scene files would hold them.
    /// </summary>
    public static class Scenes
    {
        public static void Preload()
        {
            var canvas = Build.Canvas();
            Common(canvas, Build.Slider("ProgressBar", canvas), Build.Text("ProgressText", canvas));
        }

        public static void MainMenu()
        {
            var canvas = Build.Canvas();
            var window = Build.Object("LoadingWindow", canvas, typeof(RectTransform)).transform;
            Common(canvas, Build.Slider("ProgressBar", window), Build.Text("ProgressText", window));
            var menu = Build.Add<MainMenu>("MainMenu");
            Build.Button("Quit", canvas, menu.ExitGame);
        }

        /// <summary>What every scene holds: the loading manager, the network controller and the net debug view.</summary>
        private static void Common(Transform canvas, Slider progressBar, Text progressText)
        {
            var loading = Build.Add<SceneLoadingManager>("SceneLoadingManager");
            loading.loadingWindow = canvas.Find("LoadingWindow")?.gameObject ?? Build.Object("LoadingWindow", canvas, typeof(RectTransform));
            loading.progressBar = progressBar;
            loading.progressText = progressText;
            Build.Add<NetworkMainController>("NetworkMainController").Set("_sceneLoadingManager", loading);
            var debug = Build.Add<NetDebug>("NetDebug");
            var debugCanvas = Build.Canvas("DebugCanvas");
            debugCanvas.SetParent(debug.transform, false);
            debug.Set("_debugTextFields", new[] { Build.Text("Line1", debugCanvas), Build.Text("Line2", debugCanvas), Build.Text("Line3", debugCanvas) });
        }
    }
}
