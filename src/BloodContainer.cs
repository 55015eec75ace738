using System.Collections.Generic;
using UnityEngine;

namespace Solrovik
{
    public class BloodContainer : NetPlayerSingleton<BloodContainer>
    {
        public List<GameObject> disabledBloodScreens { get; set; } = new List<GameObject>(0);

        /// <summary>
        /// Each enable lists every child anew, so repeated enabling adds no duplicates.
        /// </summary>
        private void OnEnable()
        {
            disabledBloodScreens.Clear();
            for (int i = 0; i < transform.childCount; i++)
            {
                disabledBloodScreens.Add(transform.GetChild(i).gameObject);
            }
        }
    }
}
