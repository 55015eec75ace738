using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public class WeaponShopScrollerController : MonoBehaviour
    {
        private ScrollRect _scrollRect;

        private void Awake()
        {
            Initialize();
        }

        private void Initialize()
        {
            _scrollRect = GetComponent<ScrollRect>();
        }

        /// <summary>
        /// Scrolls so the given group header sits at the top, keeping the current horizontal
        /// scroll.
        /// </summary>
        public void SelectWeaponHeader(RectTransform weaponGroupHeader)
        {
            // Content is moved by minus the header's y, keeping its x; a header at y = -300 sets
            // content y to 300.
            _scrollRect.content.anchoredPosition = new Vector2(_scrollRect.content.anchoredPosition.x, -weaponGroupHeader.anchoredPosition.y);
        }
    }
}
