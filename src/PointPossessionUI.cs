/*
 * Holds Inspector references to the background, icon and frame images of a point possession
 * element, exposing them read-only for other code to set.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public sealed class PointPossessionUI : MonoBehaviour
    {
        [SerializeField] private Image _background;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _frame;
        
        public Image Background => _background;
        public Image Icon => _icon;
        public Image Frame => _frame;
    }
}
