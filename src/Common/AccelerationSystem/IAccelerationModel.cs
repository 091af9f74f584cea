/*
 * Read-only speed values of a moving unit; CarModel maps TurnRate to its rotation speed.
 */
namespace Common.AccelerationSystem
{
    public interface IAccelerationModel
    {
        float CurrentSpeed { get; }
        float TurnRate { get; }
        float MinSpeed { get; }
        float MaxSpeed { get; }
    }
}
