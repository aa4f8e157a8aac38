/*
 * Finds the CameraInterface on the main camera when the manager wakes and again on every scene
 * change, and initializes it. If the main camera has no CameraInterface, the property is null and
 * the static AddCameraController helpers cannot be used.
 */
using ZalvaTor.Core.Managers;
using UnityEngine;

namespace OpenCity.Management.Camera
{
    public class CameraManager : Manager<CameraManager>
    {
        public CameraInterface CameraInterface { get; private set; }

        protected override void AwakeManager()
        {
            ConfigureDefaultCamera();
        }

        public override void OnSceneChanged()
        {
            ConfigureDefaultCamera();
        }

        private void ConfigureDefaultCamera()
        {
            this.CameraInterface = UnityEngine.Camera.main.GetComponent<CameraInterface>();
            if (this.CameraInterface != null)
            {
                this.CameraInterface.Initialize();
            }
        }

        public static CameraController AddCameraController(CameraController cameraControllerPrefab)
        {
            CameraInterface interf = CameraManager.Instance.CameraInterface;
            return interf.AddCameraController(cameraControllerPrefab);
        }

        public static T AddCameraController<T>(T cameraControllerPrefab)
            where T : CameraController
        {
            // The as-cast returns the created instance typed as the prefab's own controller type.
            return AddCameraController(cameraControllerPrefab as CameraController) as T;
        }
    }
}
