using System.Collections.Generic;
using Common.Economics;
using UnityEngine;

namespace Common.Purchases
{
    public sealed class StoreItem : IStoreItem
    {
        /// <summary>
        /// The icon and the two flags are not read anywhere in the game.
        /// </summary>
        public StoreItem(List<ICurrency> currencies, StoreItemInfo itemInfo, Sprite icon, bool isConsumable, bool isPurchased)
        {
            Currencies = currencies;
            ItemInfo = itemInfo;
        }

        #region IStoreItem implementation

        public IEnumerable<ICurrency> Currencies { get; }

        public StoreItemInfo ItemInfo { get; }

        #endregion
    }
}
