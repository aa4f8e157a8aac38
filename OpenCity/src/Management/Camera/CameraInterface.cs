/*
 * Keeps one camera controller per CameraType under the camera object and switches which one is
 * active. Initialize must run first: it builds the lookup from child objects, disables them and
 * activates the ThirdPerson controller if there is one. Controllers can later be added from
 * prefabs, replacing any of the same type, or destroyed. The target is stored here and shared by
 * every controller.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OpenCity.Management.Camera
{
    public class CameraInterface : MonoBehaviour
    {
        private Dictionary<CameraType, CameraController> cameraControllers;

        /// <summary>
        /// Setting the target here or through SetTarget calls no controller's OnTargetChanged; only
        /// CameraController.Target does that.
        /// </summary>
        public Transform target;
        private CameraController activeCamera;

        public Transform Target
        {
            get { return this.target; }
            set { this.SetTarget(value); }
        }

        public CameraType CameraType
        {
            // None while no controller is active.
            get { return (this.activeCamera != null) ? this.activeCamera.CameraType : CameraType.None; }
            set { this.SetCameraByType(value); }
        }

        public CameraController ActiveCamera
        {
            get { return this.activeCamera; }
            set { this.SetCamera(value); }
        }

        public void Initialize()
        {
            this.cameraControllers = new Dictionary<CameraType, CameraController>();

            // Collect all camera controllers
            foreach (Transform child in transform)
            {
                CameraController camCon = child.GetComponent<CameraController>();
                if (camCon)
                {
                    // With two children of the same type, the later one takes the slot; both stay
                    // disabled.
                    this.cameraControllers[camCon.CameraType] = camCon;
                    camCon.gameObject.SetActive(false);
                    camCon.CameraInterface = this;
                }
            }

            // Does nothing if no ThirdPerson controller was found.
            this.SetCameraByType(CameraType.ThirdPerson);
        }

        public void SetCameraByType(CameraType cameraType)
        {
            // Unknown types are ignored, and the current camera stays active.
            if (!this.cameraControllers.ContainsKey(cameraType))
                return;

            CameraController camera = this.cameraControllers[cameraType];
            this.SetCamera(camera);
        }

        public void SetCamera(CameraController camera)
        {
            // The old camera is disabled before the new one is enabled. Passing the same
            // controller again disables and re-enables it and runs both hooks. The camera passed
            // in must not be null.
            if (this.activeCamera)
            {
                this.activeCamera.gameObject.SetActive(false);
                this.activeCamera.OnCameraDeactivated();
            }
            this.activeCamera = camera;
            this.activeCamera.gameObject.SetActive(true);
            this.activeCamera.OnCameraActivated();
        }

        public CameraController GetCameraByType(CameraType cameraType)
        {
            if (!this.cameraControllers.ContainsKey(cameraType))
                return null;

            return this.cameraControllers[cameraType];
        }

        public T AddCameraController<T>(T camControllerPrefab)
            where T : CameraController
        {
            return (T)this.AddCameraController(camControllerPrefab as CameraController);
        }

        public CameraController AddCameraController(CameraController camControllerPrefab)
        {
            CameraType camType = camControllerPrefab.CameraType;
            CameraController oldInstance = this.GetCameraByType(camType);
            if (oldInstance != null)
            {
                this.DestroyCameraController(camType);
            }

            // Placed at the interface's position and rotation and parented to it. It is not made
            // the active camera here, so SetCamera or SetCameraByType is needed to use it.
            CameraController newCamInstance = Instantiate(camControllerPrefab, this.transform.position, this.transform.rotation) as CameraController;
            newCamInstance.transform.parent = this.transform;
            newCamInstance.CameraInterface = this;

            this.cameraControllers[newCamInstance.CameraType] = newCamInstance;

            return newCamInstance;
        }

        public void DestroyCameraController(CameraType cameraType)
        {
            if (this.cameraControllers.ContainsKey(cameraType))
            {
                CameraController camController = this.cameraControllers[cameraType];
                this.cameraControllers.Remove(cameraType);
                Destroy(camController.gameObject);
            }
        }

        public void SetTarget(Transform target)
        {
            this.target = target;
        }
    }
}
