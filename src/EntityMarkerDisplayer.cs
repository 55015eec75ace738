/*
 * Turns a minimap marker to the entity's heading, mapping world forward z onto the map's up axis
 * and forward x onto its right axis.
 */
using System;
using UnityEngine;

namespace Solrovik
{
    [Obsolete]
    public sealed class EntityMarkerDisplayer : MarkerDisplayer
    {
        private RectTransform _map;

        protected override void Update()
        {
            base.Update();
            _marker.rectTransform.up = _map.up * Entity.forward.z + _map.right * Entity.forward.x;
        }

        protected override void Initialize()
        {
            base.Initialize();
            _map = Singleton<MiniMapController>.Instance.Map;
        }
    }
}
