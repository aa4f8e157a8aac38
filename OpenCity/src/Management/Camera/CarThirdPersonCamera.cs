/*
 * Follows the car from behind and above with damped motion. Activation targets the car's COM
 * transform, and a target change arms a reset and caches the target's rigidbody. Each LateUpdate
 * first picks a wanted yaw in UpdateWantedRotationAngle, from either the car's heading or its
 * smoothed ground velocity. It then lerps yaw and height toward their goals and places the camera
 * distance units behind along that yaw. Last, it aims at the centre of mass raised by height times
 * targetHeightRatio.
 */
using UnityEngine;

namespace OpenCity.Management.Camera
{
    public class CarThirdPersonCamera : CameraController
    {
        public float distance = 5.0f;
        public float height = 2.0f;
        public float targetHeightRatio = 0.5f;
        public float heightDamping = 4.25f;
        public float rotationDamping = 3.0f;
        public bool followVelocity = true;
        public float velocityDamping = 8f;
        public bool UseBackwardsDelay = true;
        public float BackwardsDelayAngle = 90f;
        public float BackwardsDelay = 2f;

        /// <summary>
        /// Seconds the car has moved more than BackwardsDelayAngle away from its facing; it returns
        /// to zero only once the angle drops below that limit.
        /// </summary>
        private float currentBackwardsDelay = 0f;
        private Vector3 lastPos = Vector3.zero;
        private Vector3 currentVelocity = Vector3.zero;
        private float wantedRotationAngle;

        /// <summary>
        /// Starts true so the first frame with a target seeds lastPos, yaw and velocity instead of
        /// measuring a jump from the zero vector.
        /// </summary>
        private bool reset = true;

        private Rigidbody targetRigidbody;

        public override void OnCameraActivated()
        {
            Management.CarManagement.CarManager carManager = CarManagement.CarManager.Instance;
            if (carManager.Car)
            {
                Target = carManager.Car.COM;
            }
        }

        protected override void OnTargetChanged()
        {
            reset = true;
            // If the new target has no rigidbody, targetRigidbody keeps whatever it held before.
            Rigidbody rigidbody = Target.rigidbody;
            if (rigidbody)
            {
                targetRigidbody = rigidbody;
            }
        }

        void LateUpdate()
        {
            // Paused or zero-length frames are skipped, since UpdateWantedRotationAngle divides by
            // deltaTime.
            if (Time.timeScale == 0 || Time.deltaTime == 0)
                return;


            // Early out if we don't have a target
            if (!Target)
                return;

            if (reset)
            {
                lastPos = Target.position;
                wantedRotationAngle = Target.eulerAngles.y;
                // Seeds the smoothed velocity along the car's heading, so the Atan2 yaw starts out
                // matching the car.
                currentVelocity = Target.forward * 2;

                reset = false;
            }

            UpdateWantedRotationAngle();

            // Calculate the current rotation angles
            float wantedHeight = Target.position.y + height;
            float currentRotationAngle = CameraTransform.eulerAngles.y;
            float currentHeight = CameraTransform.position.y;

            // Damp the rotation around the y-axis
            currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);

            // Damp the height
            currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);

            // Convert the angle into a rotation
            Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

            // Set the position of the camera on the x-z plane to:
            // distance meters behind the target
            CameraTransform.position = Target.position;
            // Example: a yaw of 90 turns forward into +x, so with distance 5 the camera sits 5
            // units toward -x of the target.
            CameraTransform.position -= currentRotation * Vector3.forward * distance;

            // Set the height of the camera
            Vector3 newPos = CameraTransform.position;
            newPos.y = currentHeight;
            CameraTransform.position = newPos;

            if (targetRigidbody)
            {
                // The centre of mass is divided per axis by the target's local scale before
                // TransformPoint maps it into world space.
                Vector3 com = Vector3.Scale(targetRigidbody.centerOfMass, new Vector3(1f / Target.transform.localScale.x, 1f / Target.transform.localScale.y, 1f / Target.transform.localScale.z));
                com = Target.transform.TransformPoint(com);
                CameraTransform.LookAt(com + (Vector3.up * height * targetHeightRatio));
            }
            else
            {
                // Always look at the target
                CameraTransform.LookAt(Target.position + (Vector3.up * height * targetHeightRatio));
            }

        }

        /// <summary>
        /// Sets wantedRotationAngle; when following velocity it also advances lastPos, so the next
        /// call measures exactly one frame of travel.
        /// </summary>
        void UpdateWantedRotationAngle()
        {
            if (!followVelocity)
            {
                wantedRotationAngle = Target.transform.eulerAngles.y;
                return;
            }

            // Calculate the current velocity
            Vector3 velocity = (Target.position - lastPos) / Time.deltaTime;
            // Only horizontal motion counts, both for the backwards angle and for the 1 unit per
            // second threshold below.
            velocity.y = 0;
            lastPos = Target.position;
            if (UseBackwardsDelay)
            {
                // Calculate angle of velocity
                float angle = Vector3.Angle(Target.forward, velocity);

                // Example with defaults: reversing puts velocity near 180 degrees from forward,
                // over the 90 limit, so for 2 seconds the camera keeps the car's facing and only
                // then swings to follow the reverse motion.
                if (angle > BackwardsDelayAngle)
                {
                    currentBackwardsDelay += Time.deltaTime;
                    if (currentBackwardsDelay < BackwardsDelay)
                    {
                        wantedRotationAngle = Target.rotation.eulerAngles.y;
                        return;
                    }
                }
                if (angle < BackwardsDelayAngle)
                {
                    currentBackwardsDelay = 0;
                }
            }

            // If the velocity is too small, simply use the target's rotation
            if (velocity.magnitude > 1f)
            {
                // At or below 1 unit per second nothing is set here, so the yaw from the last
                // qualifying frame stands.
                currentVelocity = Vector3.Lerp(currentVelocity, velocity, velocityDamping * Time.deltaTime);
                // Atan2(x, z) measures yaw from +z toward +x, matching Unity's Euler y; velocity
                // (1, 0, 1) gives 45.
                wantedRotationAngle = (Mathf.Atan2(currentVelocity.x, currentVelocity.z) * Mathf.Rad2Deg);
            }
        }



    }
}
