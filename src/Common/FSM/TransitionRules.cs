/*
 * Allow-list of state changes. A move is allowed only if a rule names exactly that from-to pair,
 * compared with the type's default equality. ToList copies the rules, so later changes to the
 * source have no effect.
 */
using System.Collections.Generic;
using System.Linq;

namespace Common.FSM
{
    public sealed class TransitionRules<TState>
    {
        private readonly List<FSMRule<TState>> rules;

        public TransitionRules(IEnumerable<FSMRule<TState>> rules)
        {
            this.rules = rules.ToList();
        }

        public bool IsAllowed(TState from, TState to)
        {
            var comparer = EqualityComparer<TState>.Default;
            return rules.Any(r => comparer.Equals(r.From, from) && comparer.Equals(r.To, to));
        }
    }
}
