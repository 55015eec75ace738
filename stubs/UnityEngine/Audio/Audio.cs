// Stand-in for Unity's audio: clips with a length, sources that play them in real time at their pitch, the mixer's values.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public sealed class AudioListener : Behaviour
    {
    }

    /// <summary>A clip plays in real time scaled by pitch, so a pitch of 0 holds it where it is.</summary>
    public class AudioSource : Behaviour
    {
        private bool _playing;
        private float _pitch = 1f;
        private float _position;
        private float _stamp;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public int priority { get; set; } = 128;

        public float pitch
        {
            get => _pitch;
            set
            {
                Sync();
                _pitch = value;
            }
        }

        /// <summary>
        /// When looping, time keeps growing past the clip's length here, whereas Unity's
        /// AudioSource.time wraps back to the start of the clip.
        /// </summary>
        public float time
        {
            get
            {
                Sync();
                return _position;
            }
        }

        public bool isPlaying
        {
            get
            {
                Sync();
                if (_playing && !loop && _position >= clip.length)
                    _playing = false;
                return _playing;
            }
        }

        public void Play()
        {
            Sync();
            _playing = clip != null;
            _position = 0f;
        }

        public void Stop()
        {
            Sync();
            _playing = false;
            _position = 0f;
        }

        /// <summary>
        /// Plays nothing in this stub, unlike Unity, which plays the clip over whatever the source
        /// is playing.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
        }

        private void OnEnable()
        {
            if (playOnAwake && clip != null)
                Play();
        }

        private void Sync()
        {
            if (_playing)
                _position += (Time.realtimeSinceStartup - _stamp) * _pitch;
            _stamp = Time.realtimeSinceStartup;
        }
    }
}

namespace UnityEngine.Audio
{
    using System.Collections.Generic;

    public sealed class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        /// <summary>
        /// Always succeeds here and stores any name, whereas Unity returns false for a parameter
        /// the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }
}
