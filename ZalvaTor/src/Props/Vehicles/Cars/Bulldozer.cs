/*
 * Bulldozer that steers by turning a Hinge transform; the override does not call base steering, so
 * no wheel yaw is updated.
 */
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar;
using UnityEngine;

namespace ZalvaTor.Props.Vehicles.Cars
{
    public class Bulldozer : AdvancedCar.AdvancedCar
    {
        public Transform Hinge;
        private float hingeRotation;

        protected override void UpdateSteering()
        {
            float angle = Mathf.Clamp(SteerInput * MaxSteeringAngle, -MaxSteeringAngle, MaxSteeringAngle);
            hingeRotation = Mathf.Lerp(hingeRotation, angle, Time.deltaTime * SteeringSpeed);

            // Hinge must be assigned; its yaw follows the same lerp as the wheel steering in Car.
            Hinge.localRotation = Quaternion.Euler(0f, hingeRotation, 0f);
        }
    }
}
