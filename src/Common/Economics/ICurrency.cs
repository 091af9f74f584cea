/*
 * A currency balance with a code, whole-number increase and decrease, and a change event.
 */
using System;

namespace Common.Economics
{
    public interface ICurrency
    {
        event Action Changed;

        float Current { get; }
        string CurrencyCode { get; }

        void Increase(int increaseValue);
        void Decrease(int decreaseValue);
    }
}
