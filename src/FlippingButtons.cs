/*
 * Shifts a content rect sideways by 10 times a reference panel's width per call. Because the
 * multiplication is component-wise, a panel 40 wide moves the content 400 along x and 0 along y.
 */
using UnityEngine;
using RectTransform = UnityEngine.RectTransform;

namespace Solrovik
{
    public class FlippingButtons : MonoBehaviour
    {
        public RectTransform content;
        public RectTransform textPanel;
        public void SctollRight()
        {
            content.anchoredPosition += Vector2.right * textPanel.sizeDelta * 10;
        }
        public void SctollLeft()
        {
            content.anchoredPosition += Vector2.left * textPanel.sizeDelta * 10;
        }
    }
}
