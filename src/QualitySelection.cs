/*
 * Cycles Unity quality levels with the SwitchButton arrows and shows a display name from
 * _qualityNames, indexed by the current level. That array needs one entry per quality level, in
 * the same order.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

namespace Solrovik
{
    public class QualitySelection : SwitchButton
    {
        [SerializeField]
        private string[] _qualityNames = new string[0];

        [Header("UI")] public Text changedText;
        
        [System.Obsolete] void Awake()
        {
            onSwitchElement += SetQuality;
            // currentIndex is not synced with the active level, so the first press always starts
            // from 0.
            maxIndex = _qualityNames.Length - 1;
        }

        [System.Obsolete]
        private void OnEnable()
        {
            changedText.text = _qualityNames[(int) QualitySettings.currentLevel];
        }

        [System.Obsolete]
        public void SetQuality(int index)
        {
            QualitySettings.SetQualityLevel(index);
            changedText.text = _qualityNames[(int) QualitySettings.currentLevel];
        }

        [System.Obsolete]
        public void SetVSync(bool useVSync) =>
            QualitySettings.vSyncCount = useVSync == true ? 1 : 0;
    }
}
