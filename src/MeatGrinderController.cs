/*
 * Spins the blades transform around its down axis by rotationSpeed degrees per second while the
 * building is working.
 */
using UnityEngine;

namespace Solrovik
{
    public class MeatGrinderController : SwitchableBuilding
    {
        public Transform blades;
        public float rotationSpeed = 1.0f;

        private void Update()
        {
            if (IsWorking)
            {
                blades.Rotate((-Vector3.up) * rotationSpeed * Time.deltaTime);
            }
        }
    }
}
