/*
 * Marker interface with no members, for objects that AI can be given as a target.
 */
namespace AI
{
    public interface IAITarget
    {
    }
}
