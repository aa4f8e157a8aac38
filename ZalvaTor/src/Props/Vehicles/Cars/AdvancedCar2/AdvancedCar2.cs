using ZalvaTor.Props.Vehicles.Cars.AdvancedCar2.States;
using ZalvaTor.Tools.StateMachine;
using UnityEngine;

namespace ZalvaTor.Props.Vehicles.Cars.AdvancedCar2
{
    /// <summary>
    /// Car whose gear is a state: Neutral, Driving or Reversing. It starts in Neutral and updates
    /// its state machine in each physics step.
    /// </summary>
    public class AdvancedCar2 : BaseCar.Car
    {
        /// <summary>
        /// Below this speed in km/h the car counts as standing still.
        /// </summary>
        public float StandingStillSpeedKmh = 1f;

        public int GearIndex { get; set; }

        public StateMachine StateMachine { get; private set; }

        public bool IsStandingStill
        {
            get { return Mathf.Abs(SpeedKmh) < StandingStillSpeedKmh; }
        }

        protected override void Awake()
        {
            base.Awake();

            StateMachine = new StateMachine(this);
            StateMachine.ChangeState(new Neutral());
        }

        protected override void InitializeCarComponents()
        {
        }

        protected override void FixedUpdate()
        {
            UpdateSpeedCalculations();
            base.FixedUpdate();
        }

        protected override void UpdateAcceleration()
        {
            StateMachine.Update();
        }

        /// <summary>
        /// Pushes along the motor input, scaled by the given factor, up to MaxSpeedKmh.
        /// </summary>
        public void UpdateAcceleration2(float scale)
        {
            if (Mathf.Abs(SpeedKmh) >= MaxSpeedKmh)
            {
                return;
            }

            Vector3 force = transform.forward * (MotorForce * MotorInput * scale);
            rigidbody.AddForce(force, ForceMode.Acceleration);
        }

        /// <summary>
        /// Slows the car by BrakeForce times the given strength, never past standing still.
        /// </summary>
        public void UpdateBrake(float strength)
        {
            Vector3 velocity = rigidbody.velocity;
            float change = Mathf.Min(velocity.magnitude, BrakeForce * strength * Time.deltaTime);
            rigidbody.AddForce(-velocity.normalized * change, ForceMode.VelocityChange);
        }
    }
}
