/*
 * Fixed-speed model in which the single constructor value is reported as the current, minimum and
 * maximum speed alike, so any reader sees a range of zero width.
 */
namespace Common.AccelerationSystem
{
    public sealed class AccelerationModel : IAccelerationModel
    {
        private readonly float speed;
        private readonly float turnRate;

        public AccelerationModel(float speed)
        {
            this.speed = speed;
        }
        
        // Interface methods
        //
        float IAccelerationModel.CurrentSpeed
        {
            get { return speed; }
        }
        
        float IAccelerationModel.TurnRate
        {
            get { return turnRate; }
        }
        
        float IAccelerationModel.MinSpeed
        {
            get { return speed; }
        }
        
        float IAccelerationModel.MaxSpeed
        {
            get { return speed; }
        }
    }
}
