/*
 * Base for currencies that keeps a float balance, changed by whole-number amounts through
 * ICurrency, and raises Changed after every change. Subclasses only set currencyCode.
 */
using System;

namespace Common.Economics
{
    public abstract class Currency : ICurrency
    {
        /// <summary>
        /// Starts with an empty handler so it can be raised with no subscribers.
        /// </summary>
        public event Action Changed = () => { };

        private float current;
        protected string currencyCode;

        protected Currency(float initValue)
        {
            current = initValue;
        }

        float ICurrency.Current
        {
            get { return current; }
        }

        string ICurrency.CurrencyCode
        {
            get { return currencyCode; }
        }

        void ICurrency.Increase(int increaseValue)
        {
            current += increaseValue;
            Changed();
        }

        void ICurrency.Decrease(int decreaseValue)
        {
            current -= decreaseValue;
            Changed();
        }
    }
}
