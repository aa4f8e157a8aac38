using UnityEngine;

namespace ZalvaTor.Core.Managers {
    /// <summary>
    /// Class that serves as an easy accessor to a Manager, preferably used in cases where you want Inspector access to a Manager instance, 
    /// but don't want to have access to the entire class, e.g. for AwesomeCore and AwesomeScene.
    /// </summary>
    public class ManagerHandle : MonoBehaviour {
        /// <summary>
        /// Set by Manager once AwakeManager has run.
        /// </summary>
        public bool Initialized { get; protected set; }

        public virtual void Initialize() { }

        /// <summary>
        /// Called by AwesomeCore after each scene's AwesomeScene is loaded.
        /// </summary>
        public virtual void OnSceneChanged() { }
    }
}
