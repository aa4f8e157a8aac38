using ZalvaTor.Tools.StateMachine;
using UnityEngine;

namespace ZalvaTor.Props.Vehicles.Cars.AdvancedCar2.States
{
    /// <summary>
    /// Forward gear: positive input drives forward, and negative input brakes until the car stops.
    /// </summary>
    public class Driving : State
    {
        public override void Enter(MonoBehaviour entity)
        {
            AdvancedCar2 car = (AdvancedCar2)entity;
            car.GearIndex = 1;
        }

        public override void Update(MonoBehaviour entity)
        {
            AdvancedCar2 car = (AdvancedCar2)entity;

            if (car.MotorInput > 0)
            {
                car.UpdateAcceleration2(1);
            }
            else if (car.MotorInput < 0)
            {
                // The car switches to neutral only once it has stopped, so reverse input brakes
                // first instead of flipping direction at speed.
                if (car.IsStandingStill)
                {
                    car.StateMachine.ChangeState(new Neutral());
                }
                else
                {
                    car.UpdateBrake(1);
                }
            }
        }
    }
}
