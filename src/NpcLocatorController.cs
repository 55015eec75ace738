/*
 * Returns every collider within a fixed 50-unit sphere around a position whose layer is in the
 * given mask.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solrovik
{
    public sealed class NpcLocatorController
    {
        public List<Collider> ScanLocation(Vector3 position, LayerMask layerMask)
        {
            return Physics.OverlapSphere(position, 50, layerMask.value).ToList();
        }
    }
}
