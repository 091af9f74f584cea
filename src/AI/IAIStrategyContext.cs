/*
 * Gives an AI strategy its unit's transform and a way to replace the target it works with.
 */
using UnityEngine;

namespace AI
{
    public interface IAIStrategyContext
    {
        Transform GetTransform();

        void UpdateTarget(IAITarget target);
    }
}
