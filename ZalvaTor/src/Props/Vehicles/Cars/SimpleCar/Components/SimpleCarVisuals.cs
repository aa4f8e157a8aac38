/*
 * Spins each wheel model around its x axis in every physics step, in proportion to the rigidbody's
 * speed. It converts distance travelled into turns of the wheel's circumference and then into
 * degrees. AnimateWheels turns the animation off.
 */
using UnityEngine;
using ZalvaTor.Props.Vehicles.Cars.BaseCar.Components;

namespace ZalvaTor.Props.Vehicles.Cars.SimpleCar.Components
{
    public class SimpleCarVisuals : CarVisuals
    {
        public bool AnimateWheels = true;
        public float WheelDiameter = 0.8f;

        private void FixedUpdate()
        {
            UpdateWheelRotation();
        }

        private void UpdateWheelRotation()
        {
            if (!AnimateWheels)
            {
                return;
            }

            float velocity = rigidbody.velocity.magnitude;

            for (int i = 0; i < Car.WheelData.Count; i++)
            {
                WheelData wheel = Car.WheelData[i];

                //Get radians per second (in this case acutally _round_ per second)
                float circumference = Mathf.PI*WheelDiameter;
                // Direction comes from the sign of MotorInput, not from the velocity;
                // Mathf.Sign(0) is 1, so a car coasting with no input spins forward.
                float rotationPerSecond = Mathf.Sign(Car.MotorInput)*(velocity/circumference);

                //Get rotation per second
                float rotationPerSecondDegs = rotationPerSecond*360;

                //Get rotation per frame by dividing by fps
                float inverseFrameRate = 1.0f/Time.deltaTime;
                // Dividing by the inverse frame rate multiplies by deltaTime. At 10 m/s with
                // diameter 0.8, that is about 3.98 turns, or 1432 degrees, per second, so about
                // 28.6 degrees in a 0.02 s step.
                float rotationPerFrame = rotationPerSecondDegs/inverseFrameRate;

                wheel.Rotation.x += rotationPerFrame;

                Quaternion rot = Quaternion.Euler(wheel.Rotation);
                // Anchor i is paired with WheelData i, which relies on Car building WheelData in
                // anchor order; x wraps through Car's modulo step.
                Car.WheelAnchors[i].localRotation = rot;
            }
        }
    }
}
