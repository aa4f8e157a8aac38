/*
 * Pins the camera to the current car's hood-camera transform: activation takes that transform as
 * the target, and each late update copies its position and rotation with no smoothing.
 */
using UnityEngine;

namespace OpenCity.Management.Camera
{
    public class CarFirstPersonCamera : CameraController
    {
        public override void OnCameraActivated()
        {
            Management.CarManagement.CarManager carManager = CarManagement.CarManager.Instance;
            if (carManager.Car)
            {
                ZalvaTor.Props.Vehicles.Cars.AdvancedCar.AdvancedCar car = carManager.Car;
                Transform hoodTransform = car.CarVisuals.HoodCameraTransform;
                Target = hoodTransform;
            }
        }

        void LateUpdate()
        {
            // Target stays null if no car existed at activation, and the camera then stays where
            // it was.
            if (Target == null)
                return;
            CameraTransform.position = Target.transform.position;
            CameraTransform.rotation = Target.transform.rotation;
        }

    }

}
