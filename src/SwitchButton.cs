/*
 * Base class for the settings selectors. It cycles currentIndex over 0 to maxIndex inclusive,
 * wrapping at both ends, and reports each new index through onSwitchElement.
 */
using UnityEngine;

namespace Solrovik
{
    public class SwitchButton : MonoBehaviour
    {
        public int maxIndex = 1;
        protected int currentIndex;

        protected delegate void OnSwitchElement(int index);

        protected event OnSwitchElement onSwitchElement;

        public virtual void SelectNextElement()
        {
            currentIndex++;
            // With maxIndex 2, repeated presses give 1, 2, 0, 1.
            if (currentIndex > maxIndex)
                currentIndex = 0;
            onSwitchElement?.Invoke(currentIndex);
        }

        public virtual void SelectPreviousElement()
        {
            currentIndex--;
            if (currentIndex < 0)
                currentIndex = maxIndex;
            onSwitchElement?.Invoke(currentIndex);
        }
    }
}
