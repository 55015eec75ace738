/*
 * Shifts a content rect sideways by 25 times a reference panel's width per call. Vector2 times
 * Vector2 multiplies component-wise, so a panel 40 wide moves the content 1000 along x and 0 along
 * y.
 */
using UnityEngine;
using RectTransform = UnityEngine.RectTransform;

namespace Solrovik
{
    public class ChangingScreen : MonoBehaviour
    {
        public RectTransform content;
        public RectTransform textPanel;
        public void SctollRight()
        {
            content.anchoredPosition += Vector2.right * textPanel.sizeDelta * 25;
        }
        public void SctollLeft()
        {
            content.anchoredPosition += Vector2.left * textPanel.sizeDelta * 25;
        }
    }
}
