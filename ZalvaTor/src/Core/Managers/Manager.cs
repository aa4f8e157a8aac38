/*
 * Generic base for singleton managers, whose static Instance is resolved through
 * AwesomeCore.GetManager and cached per closed type. Unity's Awake, Start and Update are forwarded
 * to the virtual AwakeManager, StartManager and UpdateManager hooks. Initialize routes into the
 * same Awake, so the core can initialize a manager explicitly. The Initialized flag makes
 * AwakeManager run at most once per object, whichever path comes first. Helpers find or create
 * named child transforms and components under the core's transforms.
 */
using UnityEngine;
using ZalvaTor.Core.Pooling;

namespace ZalvaTor.Core.Managers {
    public abstract class Manager<T> : ManagerHandle where T : ManagerHandle {
        private static T instance;

        public static T Instance {
            get {
                // Unity reports a destroyed object as equal to null, so a manager destroyed with
                // its scene is looked up again, and a null result is retried on the next access.
                if(instance == null) {
                    instance = AwesomeCore.GetManager<T>();
                }
                return instance;
            }
        }

        protected Manager() { }

        public override void Initialize() {
            Awake();
        }

        /* Unity's indirect disposage */
        private void Awake() {
            if(Initialized) {
                return;
            }

            AwakeManager();
            Initialized = true;
        }

        private void Start() {
            StartManager();
        }

        private void Update() {
            UpdateManager();
        }

        protected virtual void AwakeManager() { }
        protected virtual void StartManager() { }
        protected virtual void UpdateManager() { }

        /* Helpers */
        protected Transform VerifyTransformChild(CoreTransforms coreTransform, string childName) {
            return VerifyTransformChild(AwesomeCore.GetTransform(coreTransform), childName);
        }

        protected Transform VerifyTransformChild(Transform transform, string childName) {
            // FindChild matches a child by name; a newly created child copies the parent's world
            // position and rotation.
            Transform child = transform.FindChild(childName);
            if(child == null) {
                GameObject newChild = new GameObject(childName);
                newChild.transform.parent = transform;
                newChild.transform.position = transform.position;
                newChild.transform.rotation = transform.rotation;

                return newChild.transform;
            } else {
                return child;
            }
        }

        protected C VerifyTransformComponent<C>(CoreTransforms CoreTransform) where C : Component {
            return VerifyTransformComponent<C>(AwesomeCore.GetTransform(CoreTransform));
        }

        protected C VerifyTransformComponent<C>(Transform transform) where C : Component {
            C component = transform.gameObject.GetComponent<C>();
            // The existing component is returned when present; otherwise one is added, so the
            // result is never missing.
            if(component == null) {
                return transform.gameObject.AddComponent<C>();
            } else {
                return component;
            }
        }

        protected virtual void DebugLog(string msg) {
            // Messages are prefixed with the object name, such as "[WorldManager] ready", and the
            // gameObject is passed as the log context.
            string formatted = string.Format("[{0}] {1}", name, msg);
            
            Debug.Log(formatted, gameObject);
        }
    }
}
