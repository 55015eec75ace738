/*
 * Plays a random playlist by crossfading between two AudioSources with a DOTween sequence.
 * ChangeMusic picks a different clip, puts it on the blending source and starts the fades. When
 * the sequence completes the sources swap roles, so the source that faded in becomes main. A
 * real-time countdown of clip length plus blend offset triggers the next change. Pausing freezes
 * both sources through pitch and halts the countdown.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;

#pragma warning disable CS0618

namespace Solrovik {
    public sealed class MusicPlayer : MonoBehaviour
    {
        #region Editor fields
        [SerializeField] private AudioSource _mainMusicSource;
        [SerializeField] private AudioSource _blendingMusicSource;
        [SerializeField] private AudioClip[] _clips;
        [Range(0, 10)]
        [SerializeField] private float _blendTime;
        /// <summary>
        /// A positive offset fades the main source out first, waits that long, then fades the new
        /// clip in; zero or negative uses the reverse order.
        /// </summary>
        [Range(-10, 10)]
        [SerializeField] private float _blendOffset;
        #endregion

        #region Private fields
        /// <summary>
        /// Only the very first pick may land on any index.
        /// </summary>
        private bool _isFirstMusic = true;
        private AudioClip _cachedMusicClip;

        /// <summary>
        /// Kept so OnDestroy can stop a crossfade still running.
        /// </summary>
        private Sequence _blendingMusicSequence;
        private float _timer;

        private float _deltaTime;
        private float _previousTimeStamp;
        #endregion

        #region Public properties
        public AudioClip[] Clips => _clips;
        public float BlendTime => _blendTime;
        public float BlendOffset => _blendOffset;
        public int CurrentClipIndex { get; private set; }
        public bool IsPaused { get; private set; }
        #endregion

        #region Monobehaviour callbacks
        private void Start()
        {
            _previousTimeStamp = Time.realtimeSinceStartup;
            ChangeMusic();
        }

        private void Update()
        {
            CountMusicTime();
        }

        /// <summary>
        /// Killing without completing skips the OnComplete callback, so SwitchMusicSources does not
        /// run during destruction.
        /// </summary>
        private void OnDestroy()
        {
            _blendingMusicSequence.Kill(false);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// After the first pick, a step of 1 to Length-1 is added and wrapped, so the next clip
        /// differs when there are at least two. For example, with Length 4, index 3 and step 2, the
        /// sum 5 wraps to 1.
        /// </summary>
        private void ChooseNextIndex()
        {
            CurrentClipIndex = 
                _isFirstMusic 
                ? Random.Range(0, _clips.Length) 
                : (int)Mathf.Repeat(
                    CurrentClipIndex + Random.Range(1, _clips.Length), 
                    _clips.Length);

            _isFirstMusic = false;
        }
        /// <summary>
        /// After the first swap the blending source is the old main, already faded to 0, so the new
        /// clip rises from silence.
        /// </summary>
        private void BlendMusic()
        {
            _blendingMusicSource.clip = _cachedMusicClip;
            _blendingMusicSource.Play();
            _blendingMusicSequence = DOTween.Sequence(this);

            if (_blendOffset > 0.0f)
            {
                _blendingMusicSequence.Append(_mainMusicSource.DOFade(0, _blendTime));
                _blendingMusicSequence.AppendInterval(_blendOffset);
                _blendingMusicSequence.Append(_blendingMusicSource.DOFade(1, _blendTime));
            }
            else
            {
                _blendingMusicSequence.Append(_blendingMusicSource.DOFade(1, _blendTime));
                _blendingMusicSequence.AppendInterval(_blendOffset);
                _blendingMusicSequence.Append(_mainMusicSource.DOFade(0, _blendTime));
            }
            // Runs on unscaled time, so fades continue when Time.timeScale is 0.
            _blendingMusicSequence.SetUpdate(true);
            _blendingMusicSequence.OnComplete(SwitchMusicSources);
        }
        /// <summary>
        /// Makes the faded-in source main; the old main, now faded out, is stopped and waits as the
        /// next blending source.
        /// </summary>
        private void SwitchMusicSources()
        {
            AudioSource tmpSource = _blendingMusicSource;
            AudioSource mainSource = _mainMusicSource;
            _mainMusicSource = tmpSource;
            _blendingMusicSource = mainSource;
            _blendingMusicSource.Stop();
        }
        private void CountMusicTime()
        {
            // Uses real time so the timer ignores time scale. The stamp moves while paused too, so
            // a pause does not count against the track.
            _deltaTime = Time.realtimeSinceStartup - _previousTimeStamp;
            _previousTimeStamp = Time.realtimeSinceStartup;
            if (IsPaused) 
                return;

            _timer -= _deltaTime;
            if (_timer <= 0.0f)
                ChangeMusic();
        }
        #endregion

        #region Public methods
        public void ChangeMusic()
        {
            ChooseNextIndex();
            _cachedMusicClip = _clips[CurrentClipIndex];
            // For example, a 120 s clip with offset 2 gives the next change 122 s later.
            _timer = _cachedMusicClip.length + _blendOffset;
            BlendMusic();
            // Starts the main source if it is idle, as on the first call, so its fade-out has
            // playback to act on.
            if (!_mainMusicSource.isPlaying)
                _mainMusicSource.Play();
        }
        /// <summary>
        /// IsPaused stays false, so the countdown keeps running and ChangeMusic starts playback
        /// again when it expires.
        /// </summary>
        public void StopMusic()
        {
            _mainMusicSource.Stop();
            _blendingMusicSource.Stop();
        }
        public void RestartMusic()
        {
            // Plays the current clip again from its start, with the full time until the next change.
            _mainMusicSource.clip = _cachedMusicClip;
            _timer = _cachedMusicClip.length + _blendOffset;
            _mainMusicSource.Play();
            _blendingMusicSource.clip = null;
            _blendingMusicSource.Stop();
        }
        /// <summary>
        /// Pitch 0 holds the playback position without stopping the sources. IsPaused makes
        /// CountMusicTime skip the countdown.
        /// </summary>
        public void PauseMusic()
        {
            _mainMusicSource.pitch = 0.0f;
            _blendingMusicSource.pitch = 0.0f;
            IsPaused = true;
        }
        public void ContinueMusic()
        {
            _mainMusicSource.pitch = 1.0f;
            _blendingMusicSource.pitch = 1.0f;
            IsPaused = false;
        }
        #endregion
    }
}
