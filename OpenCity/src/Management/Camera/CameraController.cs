/*
 * Base for camera behaviours that a CameraInterface switches between by CameraType, with hooks for
 * activation, deactivation and target changes. The target is stored on the shared interface, and
 * setting it through a controller also calls that controller's OnTargetChanged.
 */
using UnityEngine;

namespace OpenCity.Management.Camera
{
    public abstract class CameraController : MonoBehaviour
    {
        /// <summary>
        /// Assigned by CameraInterface when it collects or creates the controller; Target and
        /// CameraTransform need it to be set.
        /// </summary>
        public CameraInterface CameraInterface { get; set; }
        public Transform Target
        {
            get { return this.CameraInterface.Target; }
            set
            {
                this.CameraInterface.Target = value;
                this.OnTargetChanged();
            }
        }
        public CameraType CameraType;

        public Transform CameraTransform
        {
            get { return this.CameraInterface.transform; }
        }

        public virtual void OnCameraActivated()
        {

        }

        public virtual void OnCameraDeactivated()
        {

        }

        protected virtual void OnTargetChanged()
        {

        }
    }
}
