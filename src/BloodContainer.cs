using System.Collections.Generic;
using UnityEngine;

namespace Solrovik
{
    public class BloodContainer : NetPlayerSingleton<BloodContainer>
    {
        public List<GameObject> disabledBloodScreens { get; set; } = new List<GameObject>(0);

        /// <summary>
        /// Each enable appends every child again, so repeated enabling adds duplicates.
        /// </summary>
        private void OnEnable()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                disabledBloodScreens.Add(transform.GetChild(i).gameObject);
            }
        }
    }
}
