// Stand-in for CBG's FPS material controller: hides and shows body parts of a character, keeping which are hidden.
using System.Collections.Generic;
using UnityEngine;

namespace CBG
{
    public enum FPSBodyPart
    {
        Head,
        Body,
        Arms,
        Legs
    }

    public class FPSMaterialController : MonoBehaviour
    {
        /// <summary>The parts now hidden.</summary>
        public HashSet<FPSBodyPart> hiddenParts = new HashSet<FPSBodyPart>();

        public void HideBodyPart(FPSBodyPart part) => hiddenParts.Add(part);

        public void ShowBodyPart(FPSBodyPart part) => hiddenParts.Remove(part);

        public bool IsHidden(FPSBodyPart part) => hiddenParts.Contains(part);
    }
}
