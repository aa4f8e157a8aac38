/*
 * Neutral gear for AdvancedCar2: entering sets GearIndex to 0, and each update leaves the state as
 * soon as motor input has a sign.
 */
using ZalvaTor.Tools.StateMachine;
using UnityEngine;

namespace ZalvaTor.Props.Vehicles.Cars.AdvancedCar2.States
{
    public class Neutral : State
    {
        public override void Enter(MonoBehaviour entity)
        {
            AdvancedCar2 car = (AdvancedCar2)entity;
            car.GearIndex = 0;
        }

        public override void Update(MonoBehaviour entity)
        {
            AdvancedCar2 car = (AdvancedCar2)entity;

            // Negative input selects Reversing and positive input selects Driving, each as a new
            // state instance; exactly zero input keeps the car in Neutral.
            if (car.MotorInput < 0)
            {
                car.StateMachine.ChangeState(new Reversing());
            }
            else if (car.MotorInput > 0)
            {
                car.StateMachine.ChangeState(new Driving());
            }
        }
    }
}
