/*
 * Turns the button text to selectColor while the pointer is over it and back to deselectColor when
 * it leaves. With the defaults, that is black on hover and white otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Solrovik
{
    public class GoToButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Text buttonText;
        public Color selectColor = Color.black;
        public Color deselectColor = Color.white;

        public void OnPointerEnter(PointerEventData eventData)
        {
            buttonText.color = selectColor;
        }	

        public void OnPointerExit(PointerEventData eventData)
        {
            buttonText.color = deselectColor;
        }
    }
}
