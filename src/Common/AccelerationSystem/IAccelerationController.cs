namespace Common.AccelerationSystem
{
    public interface IAccelerationController
    {
        IAccelerationModel AccelerationModel { get; }

        /// <summary>
        /// Changes the speed towards targetSpeed, an absolute speed.
        /// </summary>
        void Accelerate(float targetSpeed);
    }
}
