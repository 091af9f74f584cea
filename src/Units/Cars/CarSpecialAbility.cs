using System;
using UniRx;

namespace Units.Cars
{
    /// <summary>
    /// The special move: the car dashes at its top speed for a while, then Completed is raised.
    /// </summary>
    public sealed class CarSpecialAbility
    {
        public event Action Completed = delegate { };

        private readonly CarModel carModel;

        private const float DURATION = 3f;

        public CarSpecialAbility(CarModel carModel)
        {
            this.carModel = carModel;
        }

        public void Execute()
        {
            carModel.CurrentMoveSpeed = carModel.MaxMoveSpeed;
            Scheduler.MainThread.Schedule(Scheduler.MainThread.Now.AddSeconds(DURATION), () => Completed());
        }
    }
}
