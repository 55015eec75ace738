/*
 * Holds three mixer volumes in decibels (−80 to 0), saves them in PlayerPrefs and applies them to
 * an AudioMixer every frame. Awake loads the saved values. On a first run it instead saves the
 * inspector values and then reads them back. SetVolume changes one field and saves all three.
 * LateUpdate copies the fields into the mixer's exposed "Master", "Music" and "Effects"
 * parameters, so the mixer always ends a frame holding the fields' values.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace Solrovik
{
    public class AudioManager : Singleton<AudioManager>
    {
        [Range(-80f, 0)]
        public float globalVolume;
        [Space(15f)]
        [Range(-80f, 0f)] 
        public float musicVolume;
        [Space(15f)]
        [Range(-80f, 0f)]
        public float effectsVolume;
        [Space(15f)]
        [SerializeField]
        private AudioMixer audioMixer;

        private const string globalVolKey = "GlobalVolume";
        private const string musicVolKey = "MusicVolume";
        private const string effectslVolKey = "EffectsVolume";
        private void Awake()
        {
            Initialize();
        }

        private void LateUpdate()
        {
            // Written every frame, so any value another script sets on these mixer parameters is
            // overwritten by the fields before rendering.
            audioMixer.SetFloat("Master", globalVolume);
            audioMixer.SetFloat("Music", musicVolume);
            audioMixer.SetFloat("Effects", effectsVolume);
        }
        
        /// <summary>
        /// An enum value outside the three cases changes no field but still saves all three current
        /// values.
        /// </summary>
        public void SetVolume(eAudioVolume type, float value)
        {
            switch (type)
            {
                case eAudioVolume.Master:
                    globalVolume = value;
                    break;
                case eAudioVolume.Music:
                    musicVolume = value;
                    break;
                case eAudioVolume.Effects:
                    effectsVolume = value;
                    break;
            }

            SaveVolumeSettings();
        }

        /// <summary>
        /// Reads storage rather than the fields, so it returns the last saved value; a missing key
        /// yields PlayerPrefs' default of 0.
        /// </summary>
        public float GetSavedData(eAudioVolume param) 
        {
            switch (param)
            {
                case eAudioVolume.Master:
                    return PlayerPrefs.GetFloat(globalVolKey);
                case eAudioVolume.Music:
                    return PlayerPrefs.GetFloat(musicVolKey);
                case eAudioVolume.Effects:
                    return PlayerPrefs.GetFloat(effectslVolKey);
            }
            
            // Reached only for a value outside the enum's three members.
            return 0f;
        }

        private void Initialize()
        {
            if (PlayerPrefs.HasKey(globalVolKey) && PlayerPrefs.HasKey(musicVolKey) && PlayerPrefs.HasKey(effectslVolKey))
            {
                globalVolume    = PlayerPrefs.GetFloat(globalVolKey);
                musicVolume     = PlayerPrefs.GetFloat(musicVolKey); 
                effectsVolume   = PlayerPrefs.GetFloat(effectslVolKey);
            }
            else
            {
                // Saves the current field values under all three keys, so the recursive call finds
                // every key and loads, ending after one level. Keys are checked together: if any
                // one is missing, all three are overwritten with the field values.
                SaveVolumeSettings();
                Initialize();
            }
        }
        
        private void SaveVolumeSettings()
        {
            PlayerPrefs.SetFloat(globalVolKey, globalVolume);
            PlayerPrefs.SetFloat(musicVolKey, musicVolume);
            PlayerPrefs.SetFloat(effectslVolKey, effectsVolume);
            
            PlayerPrefs.Save();
        }
        
        public enum eAudioVolume
        {
            Master,
            Music,
            Effects
        }
    }
}
