/*
 * A store item's info and the currencies attached to it.
 */
using System.Collections.Generic;
using Common.Economics;

namespace Common.Purchases
{
    public interface IStoreItem
    {
        IEnumerable<ICurrency> Currencies { get; }

        StoreItemInfo ItemInfo { get; }
    }
}
