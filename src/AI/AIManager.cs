/*
 * Keeps a list of targets and a list of AI contexts, and hands each newly registered AI a random
 * target from the current list. Adding or removing a target invokes TargetsChanged, so subscribers
 * can re-pick targets. The event accessors swap the delegate with a compare-exchange loop, so
 * concurrent subscribe and unsubscribe calls do not overwrite each other's handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Extensions;
using Container;
using UnityEngine;

namespace AI
{
    public sealed class AIManager : IContainerItem, IDisposable
    {
        private readonly List<IAITarget>          aiTargets      = null;
        private readonly List<IAIStrategyContext> aiContexts     = null;
        /// <summary>
        /// Starts as an empty delegate, so the target methods can invoke it without a null check
        /// even when nobody has subscribed.
        /// </summary>
        private          Action                   _targetsChanged = () => { };

        public AIManager()
        {
            aiTargets  = new List<IAITarget>();
            aiContexts = new List<IAIStrategyContext>();
        }

        public event Action TargetsChanged
        {
            add
            {
                Action current = _targetsChanged;
                Action expected;
                do
                {
                    expected  =  current;
                    // The loop retries whenever another thread changed the field between the read
                    // and the exchange.
                    current   =  System.Threading.Interlocked.CompareExchange(ref _targetsChanged, (Action) Delegate.Combine(expected, value), current);
                } while (current != expected);
            }

            remove
            {
                Action current = _targetsChanged;
                Action expected;
                do
                {
                    expected = current;
                    current  = System.Threading.Interlocked.CompareExchange(ref _targetsChanged, (Action) Delegate.Remove(expected, value), current);
                } while (current != expected);
            }
        }

        public IEnumerable<IAITarget>  AiTargets    => aiTargets;
        public IEnumerable<Transform> AiTransforms => aiContexts.Select(aiContext => aiContext.GetTransform());

        public void RegisterTarget(IAITarget target)
        {
            // Duplicates are not filtered here, unlike RegisterAI; List.Remove drops only the
            // first copy.
            aiTargets.Add(target);
            _targetsChanged();
        }

        public void RegisterAI(IAIStrategyContext aiContext)
        {
            if (!aiContexts.Contains(aiContext)) aiContexts.Add(aiContext);

            // The random pick is made once, at registration; AIs registered earlier are not given
            // later targets by this class.
            aiContext.UpdateTarget(aiTargets.Random());
        }

        public void DeregisterAI(IAIStrategyContext aiContext)
        {
            aiContexts.Remove(aiContext);
        }

        public void DeregisterTarget(IAITarget target)
        {
            aiTargets.Remove(target);
            _targetsChanged();
        }
        
        Type IContainerItem.ItemType => typeof(AIManager);
        void IDisposable.Dispose() { }
    }
}
