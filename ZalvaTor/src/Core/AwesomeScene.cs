using ZalvaTor.Core.Managers;
using System.Collections.Generic;
using UnityEngine;

namespace ZalvaTor.Core {
    /// <summary>
    /// Represents a scene in the ZalvaTor. Scenes should use this class instead of attaching manager components directly to
    /// the scene. With usage of this AwesomeScene class, the scene will be connected dynamically to the AwesomeCore instance.
    /// </summary>
    public class AwesomeScene : MonoBehaviour {
        public AwesomeCore awesomeCorePrefab;
        public List<ManagerHandle> managerInstances;

        private void Awake() {
            // Touching Instance creates the core or connects this scene to the existing one.
            AwesomeCore core = AwesomeCore.Instance;
            if(core == null) {
                Debug.LogError("Unable to create AwesomeCore.");
            }
        }
    }
}
