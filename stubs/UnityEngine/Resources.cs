// Stand-in for UnityEngine.Resources: assets the host registers, else files from the Resources folder beside the game
// (text as TextAsset, JSON as a filled ScriptableObject).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Load tries registered assets, then its cache, then scans the Resources folder beside the
    /// program on each miss; JSON fills a ScriptableObject and other files become TextAssets,
    /// unlike Unity, which loads assets built into the game.
    /// </summary>
    public static class Resources
    {
        private const int LOAD_FRAMES = 2;
        private static readonly Dictionary<string, Object> _registered = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Host side: the asset that Load returns for this path.</summary>
        public static void Register(string path, Object asset) => _registered[path] = asset;

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (_registered.TryGetValue(path, out var asset) || _loaded.TryGetValue(path, out asset))
                return type.IsInstanceOfType(asset) ? asset : null;
            var file = Directory.Exists(Folder)
                ? Directory.GetFiles(Folder, "*", SearchOption.AllDirectories)
                    .FirstOrDefault(f => Path.ChangeExtension(Path.GetRelativePath(Folder, f), null).Replace('\\', '/') == path)
                : null;
            if (file == null)
                return null;
            if (Path.GetExtension(file) == ".json" && typeof(ScriptableObject).IsAssignableFrom(type))
            {
                asset = ScriptableObject.CreateInstance(type);
                JsonAsset.FromJsonOverwrite(File.ReadAllText(file), asset);
            }
            else
            {
                asset = new TextAsset(File.ReadAllText(file));
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            _loaded[path] = asset;
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var request = new ResourceRequest();
            Engine.Operation(LOAD_FRAMES, () => request.asset = Load(path, typeof(T)), request);
            return request;
        }

        internal static void Reset() => _loaded.Clear();
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; }
    }
}
