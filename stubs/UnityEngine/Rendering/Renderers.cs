// Stand-in for Unity's rendering: cameras, lights, particle systems, renderers, materials, shaders and textures, holding the values set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main => Engine.WorldComponents(false).OfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>The point <c>position.z</c> in front of the camera on the ray through the screen point (pixels, from the bottom left).</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var aspect = (float)Screen.width / Screen.height;
            var x = (position.x / Screen.width * 2f - 1f) * tan * aspect;
            var y = (position.y / Screen.height * 2f - 1f) * tan;
            return transform.position + transform.rotation * (new Vector3(x, y, 1f) * position.z);
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;

        public Color color { get; set; } = Color.white;

        public float range { get; set; } = 10f;
    }

    /// <summary>Plays from Play until Stop; Play and Stop act on the child systems too, as Unity's do by default.</summary>
    public class ParticleSystem : Component
    {
        [NonSerialized] private bool _isPlaying;
        [NonSerialized] private bool _isEmitting;
        [NonSerialized] private int _playCount;

        public bool isPlaying => _isPlaying;

        public bool isEmitting => _isEmitting;

        /// <summary>How many times it was played, for the tests.</summary>
        public int playCount => _playCount;

        public void Play()
        {
            foreach (var system in Systems())
            {
                system._isPlaying = system._isEmitting = true;
                system._playCount++;
            }
        }

        public void Stop()
        {
            foreach (var system in Systems())
                system._isPlaying = system._isEmitting = false;
        }

        /// <summary>Removes the particles alive; none are simulated, so only the playing state is left.</summary>
        public void Clear()
        {
        }

        private ParticleSystem[] Systems() => GetComponentsInChildren<ParticleSystem>(true);
    }

    public class Renderer : Component
    {
        [NonSerialized] private bool _ownsMaterial;
        private Material _sharedMaterial;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => _sharedMaterial;
            set
            {
                _sharedMaterial = value;
                _ownsMaterial = false;
            }
        }

        /// <summary>This renderer's own material: the shared one is copied on first use; one set here is used as it is.</summary>
        public Material material
        {
            get
            {
                if (!_ownsMaterial && _sharedMaterial)
                {
                    _sharedMaterial = new Material(_sharedMaterial) { name = _sharedMaterial.name + " (Instance)" };
                    _ownsMaterial = true;
                }
                return _sharedMaterial;
            }
            set
            {
                _sharedMaterial = value;
                _ownsMaterial = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = { Vector3.zero, Vector3.forward };

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, Mathf.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Length)
                Debug.LogError($"LineRenderer.SetPosition index out of bounds: {index} of {_positions.Length}");
            else
                _positions[index] = position;
        }

        public Vector3 GetPosition(int index) => index >= 0 && index < _positions.Length ? _positions[index] : Vector3.zero;
    }

    public class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
    }

    public class Material : Object
    {
        private const string COLOR = "_Color";
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = string.Empty;
        }

        /// <summary>A copy of the source: its shader, name and every value.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var pair in source._floats)
                _floats[pair.Key] = pair.Value;
            foreach (var pair in source._colors)
                _colors[pair.Key] = pair.Value;
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor(COLOR);
            set => SetColor(COLOR, value);
        }

        public void SetFloat(string name, float value) => _floats[name] = value;

        public float GetFloat(string name) => _floats.TryGetValue(name, out var value) ? value : 0f;

        public void SetColor(string name, Color value) => _colors[name] = value;

        public Color GetColor(string name) => _colors.TryGetValue(name, out var value) ? value : name == COLOR ? Color.white : Color.clear;
    }

    /// <summary>Found by name: one shader for each name asked.</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        public static Shader Find(string name)
        {
            if (name == null)
                return null;
            if (!_shaders.TryGetValue(name, out var shader) || !shader)
                _shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Texture : Object
    {
    }

    public class RenderTexture : Texture
    {
    }

    /// <summary>Draws nothing: there is no screen.</summary>
    public static class Graphics
    {
        public static void Blit(Texture source, Material mat)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }
}

namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        public static void Destroy(Object obj) => Object.Destroy(obj);
    }
}
