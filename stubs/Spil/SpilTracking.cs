// Stand-in for the Spil Games SDK (SpilGames.Unity, a service): event tracking, logged and kept in a list.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SpilGames.Unity.Base.Implementations.Tracking
{
    public static class SpilTracking
    {
        /// <summary>Stand-in: every tracked event in order; Reset clears it.</summary>
        public static readonly List<BaseTracking> Tracked = new List<BaseTracking>();

        static SpilTracking()
        {
            EngineLoop.Resetting += Tracked.Clear;
        }

        public static BaseTracking CustomEvent(string eventName) => new BaseTracking(eventName);

        public static BaseTracking IAPPurchased(string skuId, string transactionId) =>
            new BaseTracking("iapPurchased").AddCustomParameter("skuId", skuId).AddCustomParameter("transactionId", transactionId);

        public static BaseTracking IAPRestored(string skuId, string originalTransactionId, string originalPurchaseDate) =>
            new BaseTracking("iapRestored").AddCustomParameter("skuId", skuId)
                .AddCustomParameter("originalTransactionId", originalTransactionId)
                .AddCustomParameter("originalPurchaseDate", originalPurchaseDate);

        public class BaseTracking
        {
            public string Name { get; }
            public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

            internal BaseTracking(string name) { Name = name; }

            public BaseTracking AddCustomParameter(string key, object value)
            {
                Parameters[key] = value;
                return this;
            }

            /// <summary>Logs "Track: name {key=value, ...}" and appends to Tracked.</summary>
            public void Track()
            {
                // In this stub, Track only logs the event and keeps it in Tracked, whereas the
                // Spil SDK sends tracked events to its service.
                Debug.Log("Track: " + Name + " {" + string.Join(", ", Parameters.Select(p => p.Key + "=" + p.Value)) + "}");
                Tracked.Add(this);
            }
        }
    }
}
