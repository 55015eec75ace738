/*
 * Exposes the Inspector-assigned background image and TextMeshPro label of a points progress
 * element for other code to fill.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public sealed class PlayerPointsProgressUI : MonoBehaviour
    {
        [SerializeField] private Image _background;
        [SerializeField] private TMP_Text _text;

        public Image Background => _background;
        
        public TMP_Text Text => _text;
    }
}
