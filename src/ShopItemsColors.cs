using System;
using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// Text colours of shop items that can and can't be bought.
    /// </summary>
    [Serializable]
    public struct ShopItemsColors
    {
        public Color canByeColor;
        public Color canNotByeColor;
        public Color canByeColorForMoneyImage;
        public Color canNotByeColorForMoneyImage;
    }
}
