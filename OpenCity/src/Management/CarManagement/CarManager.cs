/*
 * Owns the player's car. It spawns the car at CarSpawnPoint as a child of the manager, records it
 * as the current car and switches the shared camera interface to third person. Each manager update
 * checks whether the current car lies still on its side or roof. If it does, a coroutine waits two
 * seconds, then lifts the car two units and zeroes its roll. The camera type property only
 * forwards to CameraManager.
 */
using ZalvaTor.Core.Managers;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar;
using OpenCity.Management.Camera;
using System.Collections;
using UnityEngine;

namespace OpenCity.Management.CarManagement
{
    public class CarManager : Manager<CarManager>
    {
        /// <summary>
        /// Not stored here; reads and writes go straight to CameraManager's camera interface.
        /// </summary>
        public Camera.CameraType CarCameraType
        {
            get { return GetCameraType(); }
            set { SetCamera(value); }
        }

        public Transform CarSpawnPoint;
        public bool RespawnCarOnFlip = true;
        /// <summary>
        /// Non-null while a respawn wait is pending, which also keeps a second wait from starting.
        /// </summary>
        private Coroutine carRespawnCoroutine;
        public bool ForceUseTestCar;
        public AdvancedCar TestCarPrefab;

        /// <summary>
        /// Assigning goes through SetCar, so it also resets the camera to third person.
        /// </summary>
        public AdvancedCar Car
        {
            get { return car; }
            set { SetCar(value); }
        }
        private AdvancedCar car;

        protected override void AwakeManager()
        {

        }

        protected override void UpdateManager()
        {
            // A destroyed car takes its respawn timer with it.
            if (Car == null)
            {
                // Stopping by name affects only coroutines started by that same name, which is how
                // UpdateCarFlipped is launched below.
                StopCoroutine("UpdateCarFlipped");
                carRespawnCoroutine = null;
                return;
            }

            if (RespawnCarOnFlip)
            {
                bool isFlipped = IsCarFlipped(car);
                // Starts one wait per flip and cancels it if the car stops counting as flipped,
                // for example because it starts moving, before the wait ends.
                if(carRespawnCoroutine == null && isFlipped)
                {
                    carRespawnCoroutine = StartCoroutine("UpdateCarFlipped");
                }
                else if(carRespawnCoroutine != null && isFlipped == false)
                {
                    StopCoroutine("UpdateCarFlipped");
                    carRespawnCoroutine = null;
                }
            }
        }

        private bool IsCarFlipped(AdvancedCar car)
        {
            // Example: a roll of 90 or 180 counts as flipped, while 10 or 350 does not; the bounds
            // 80 and 280 are exclusive, and both speeds must be under 1.
            float carFrontRotationZ = car.transform.rotation.eulerAngles.z;
            Vector3 velocity = car.rigidbody.velocity;
            Vector3 angularVelocity = car.rigidbody.angularVelocity;
            return velocity.magnitude < 1f && angularVelocity.magnitude < 1f && carFrontRotationZ > 80 && carFrontRotationZ < 280;
        }

        private IEnumerator UpdateCarFlipped()
        {
            yield return new WaitForSeconds(2f);
            // Acts on whatever Car is current after the wait, not on the car checked when the wait
            // began.
            FlipCar(Car);
            // Clearing the handle lets a car that is still flipped start another wait on the next
            // update.
            carRespawnCoroutine = null;
        }

        private void FlipCar(AdvancedCar car)
        {
            // Only roll is zeroed; pitch and yaw stay as they were.
            Vector3 newPosition = car.transform.position + (Vector3.up * 2f);
            Vector3 newRotation = car.transform.rotation.eulerAngles;
            newRotation.z = 0f;
            Quaternion newRotationQ = Quaternion.Euler(newRotation);

            car.rigidbody.MovePosition(newPosition);
            car.rigidbody.MoveRotation(newRotationQ);
        }

        [ContextMenu("Spawn player car")]
        public AdvancedCar SpawnPlayerCar()
        {
            GarageManager garageManager = GarageManager.Instance;
            AdvancedCar carPrefab = garageManager.GetSelectedCarPrefab();
            // Falls back to TestCarPrefab when the garage returns no prefab, and ForceUseTestCar
            // overrides both.
            AdvancedCar prefabToUse = (carPrefab != null) ? carPrefab : TestCarPrefab;
            if (ForceUseTestCar)
            {
                prefabToUse = TestCarPrefab;
            }
            AdvancedCar spawnedCar = SpawnCar(prefabToUse);

            SetCar(spawnedCar);

            return spawnedCar;
        }

        public AdvancedCar SpawnCar(AdvancedCar carPrefab)
        {
            Transform spawnPoint = CarSpawnPoint;
            AdvancedCar spawnedCar = (AdvancedCar)Instantiate(carPrefab, spawnPoint.position, spawnPoint.rotation);
            spawnedCar.transform.parent = transform;
            return spawnedCar;
        }

        public void DestroyCar(AdvancedCar car)
        {
            // Car is not cleared here; once destroyed it compares equal to null, and UpdateManager
            // then cancels any pending respawn.
            Destroy(car.gameObject);
        }

        public void DestroyCurrentCar()
        {
            DestroyCar(Car);
        }

        public void SetCar(AdvancedCar car)
        {
            this.car = car;
            // Every assignment, null included, forces the third-person camera.
            SetCamera(Camera.CameraType.ThirdPerson);
        }

        public void SetCamera(Camera.CameraType cameraType)
        {
            CameraManager cameraManager = CameraManager.Instance;
            CameraInterface cameraInterface = cameraManager.CameraInterface;
            cameraInterface.CameraType = cameraType;
        }

        public Camera.CameraType GetCameraType()
        {
            CameraManager cameraManager = CameraManager.Instance;
            return cameraManager.CameraInterface.CameraType;
        }

    }
}
