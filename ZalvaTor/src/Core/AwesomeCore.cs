/*
 * Holds the persistent root object that owns all managers and reacts to scene changes. The
 * Instance getter creates the core from the scene's AwesomeScene prefab when needed. Awake keeps
 * the object across loads and, in Initialize, ensures the named root transforms exist,
 * instantiates and initializes the core manager prefabs, then registers the current scene's
 * managers. A scene change is detected when the loaded level index differs from lastSceneIndex,
 * either in OnLevelWasLoaded or on Instance access. It then resets transforms and components,
 * drops the previous scene's managers, registers the new ones and notifies every core manager.
 * Level loads pass through LoadingScene, with PendingScene holding the target.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ZalvaTor.Core {
    /// <summary>
    /// Top-level container of the game engine.
    /// </summary>
    public class AwesomeCore : MonoBehaviour {
        /// <summary>
        /// Instantiating the prefab runs Awake before Instantiate returns, and Initialize sets this
        /// field to that object, so AssignNewInstance stores the same reference again.
        /// </summary>
        private static AwesomeCore instance;
        public static AwesomeCore Instance {
            get {
                if(instance == null) {
                    AssignNewInstance();
                }

                // Runs scene-change handling on access too, not only from OnLevelWasLoaded. Without
                // an AwesomeScene there is no core, and null is returned.
                if(instance != null && instance.HasSceneChanged) {
                    instance.OnSceneChanged();
                }

                return instance;
            }
        }

        /// <summary>
        /// Name of the intermediate scene that LoadLevel opens; the real target travels in
        /// PendingScene.
        /// </summary>
        public string LoadingScene = "LoadingScreen";

        /// <summary>
        /// Name of the scene that should be loaded after the loading scene has completed.
        /// This changes if you call LoadLevel.
        /// </summary>
        public static string PendingScene { get; private set; }
        public bool IsPaused {
            // Only an exact time scale of 0 counts as paused, so a slow-motion scale of 0.5 reads
            // as not paused.
            get { return Time.timeScale == 0f; }
            set { SetPaused(value); }
        }
        public bool IsExiting { get; private set; }

        private bool HasSceneChanged {
            // Starts out true because lastSceneIndex is -1 until Initialize records the loaded
            // level.
            get { return Application.loadedLevel != lastSceneIndex; }
        }

		private bool isInitialized;
		private int lastSceneIndex = -1;
		/// <summary>
		/// Concrete types registered from the current AwesomeScene, so UnloadAwesomeScene removes
		/// exactly those from managerInstances and leaves core managers registered.
		/// </summary>
		private List<Type> sceneManagerInstances = new List<Type>();

        /// <summary>
        /// Prefabs of the core managers; they are instantiated in VerifyManagers, and their
        /// concrete types select which registered managers receive OnSceneChanged.
        /// </summary>
        public List<Managers.ManagerHandle> managers;
        /// <summary>
        /// Keyed by each manager's concrete runtime type and holds both core and scene managers.
        /// </summary>
        private Dictionary<Type, Managers.ManagerHandle> managerInstances = new Dictionary<Type, Managers.ManagerHandle>();
        public AwesomeScene AwesomeScene { get; private set; }

        /* Components */
        private List<CoreComponent> components = new List<CoreComponent>(20);

        /* Core Transforms */
        private Dictionary<string, Transform> coreTransforms = new Dictionary<string, Transform>();
        /// <summary>
        /// Maps each core transform to the GameObject name that VerifyTransforms finds or creates;
        /// coreTransforms is keyed by these names.
        /// </summary>
        private Dictionary<CoreTransforms, string> coreTransformNames = new Dictionary<CoreTransforms, string>() {
            { CoreTransforms.Managers, "CoreManagers" },
            { CoreTransforms.SceneManagers, "SceneManagers" },
            { CoreTransforms.Gui, "Gui" },
            { CoreTransforms.Players, "Players" }
        };

        /// <summary>
        /// Assigns a new AwesomeCore instance by disposing of any existing instance and instantiating a new one from the prefab of the scene's AwesomeScene.
        /// </summary>
        private static void AssignNewInstance() {
            // Make sure that no other AwesomeCore instance exists in the scene
            AwesomeCore existingInstance = FindObjectOfType<AwesomeCore>();
            if(existingInstance != null) {
                Debug.LogWarning("Disposing old AwesomeCore...");
                // DestroyImmediate removes the old core right away, before the replacement is
                // instantiated in this same call, rather than at the end of the frame.
                DestroyImmediate(existingInstance.gameObject);
            }

            AwesomeScene awesomeSceneInScene = FindObjectOfType<AwesomeScene>();
            if(awesomeSceneInScene != null) {
                // If the scene has no AwesomeScene, instance stays null.
                instance = Instantiate(awesomeSceneInScene.awesomeCorePrefab) as AwesomeCore;
            }
        }

        private void Awake() {
            // Make sure the AwesomeCore persists over the game
            DontDestroyOnLoad(gameObject);

            Initialize();
        }

        private void Update() {
            UpdateComponents();
        }

        private void UpdateComponents() {
            for(int i = 0; i < components.Count; i++) {
                CoreComponent component = components[i];
                // Enabled is an auto-property that defaults to false, so a component is not
                // updated until something enables it.
                if(component.Enabled) {
                    components[i].Update();
                }
            }
        }

        /// <summary>
        /// Initializes this instance of the core.
        /// </summary>
        private void Initialize() {
			Debug.Log("--- AwesomeCore initialization started ---");

            // Set this as the current AwesomeCore instance
            instance = this;
            // Recording the current level here keeps HasSceneChanged false afterwards, so the
            // Instance getter does not immediately rerun scene-change handling.
            lastSceneIndex = Application.loadedLevel;

            // Prevent re-initialization
            if(isInitialized) {
                return;
            }

            // Verify the integrity of the core (existance of children objects etc.)
            VerifyIntegrity();

			// Try loading the scene of the game level
			LoadAwesomeScene();

			isInitialized = true;

			Debug.Log("--- AwesomeCore initialization finished ---");
        }

        private void VerifyIntegrity() {
            // Transforms come first because VerifyManager parents each new manager under a
            // transform looked up here, and Initialize can only be called once the instances
            // exist.
            VerifyTransforms();
            VerifyManagers();
            InitializeManagers();
        }

        private void VerifyTransforms() {
            Dictionary<CoreTransforms, string>.ValueCollection transformNames = coreTransformNames.Values;
            foreach(string transformName in transformNames) {
                // GameObject.Find only returns active objects, so an inactive object with this
                // name leads to a second one being created.
                GameObject transformObject = GameObject.Find(transformName);

                if(transformObject == null) {
                    GameObject newTransformObject = new GameObject(transformName);
                    coreTransforms[transformName] = newTransformObject.transform;

					Debug.Log("Core verification: added missing core transform \"" + transformName + "\".");
                } else if(transformObject) {
                    coreTransforms[transformName] = transformObject.transform;
                }
            }
        }

        private void VerifyManagers() {
            // Without a managers list, no core managers are created and the CoreManagers root is
            // not marked persistent.
            if(managers == null) {
                return;
            }

            foreach(Managers.ManagerHandle manager in managers) {
                VerifyManager(manager, true);
            }

            // Ensure that the core managers persist
            Transform transform = GetTransform(CoreTransforms.Managers);
            // Persisting the CoreManagers root keeps the core managers alive across loads, and
            // VerifyTransforms finds it again by name after each scene change.
            DontDestroyOnLoad(transform.gameObject);
        }

        private void VerifyManager(Managers.ManagerHandle manager, bool isCoreManager = false) {
            Type managerType = manager.GetType();

            // A manager is looked up as a child named after its type, so a WorldManager prefab
            // ends up as a "WorldManager" object under "CoreManagers".
            Transform coreManagers = isCoreManager ? GetTransform(CoreTransforms.Managers) : GetTransform(CoreTransforms.SceneManagers);
            Transform instance     = coreManagers.Find(managerType.Name);
            if(instance == null) {
                Managers.ManagerHandle instanceComponent = (Managers.ManagerHandle) Instantiate(manager);
                // The copy is renamed after its type so the Find above matches it on later
                // verification.
                instanceComponent.name = managerType.Name;
                instanceComponent.transform.parent = coreManagers;
                managerInstances[managerType] = instanceComponent;

				Debug.Log("Loaded " + managerType + ".");
            } else if(instance) {
                // An existing child is reused rather than cloned again, and is registered under
                // the same concrete type.
                managerInstances[managerType] = instance.GetComponent<Managers.ManagerHandle>();
            }
        }

        private void InitializeManagers() {
            foreach(Managers.ManagerHandle manager in managerInstances.Values) {
                // For Manager subclasses, Initialize runs the manager's Awake, which returns early
                // when Unity has already run it during instantiation.
                manager.Initialize();
            }
        }

        /* Manager helpers */
        public static void AddManager<T>(Managers.ManagerHandle manager) where T : Managers.ManagerHandle {
            // The key is typeof(T), not the runtime type, and the cast throws InvalidCastException
            // when the manager is not a T.
            Instance.managerInstances[typeof(T)] = (T) manager;
        }

        public static T GetManager<T>() where T : Managers.ManagerHandle {
            T manager = null;

            // An exact type match is tried first; otherwise every registered manager assignable to
            // T is checked, and the last match the enumeration yields is kept.
            if(Instance.managerInstances.ContainsKey(typeof(T))) {
                manager = (T) Instance.managerInstances[typeof(T)];
            } else {
                foreach(KeyValuePair<Type, Managers.ManagerHandle> pair in Instance.managerInstances) {
                    Managers.ManagerHandle value = pair.Value;
                    if(value is T) {
                        manager = (T) value;
                    }
                }
            }

            // A found manager is initialized before it is returned; when nothing matches, null is
            // returned.
            if(manager != null && !manager.Initialized) {
                manager.Initialize();
            }

            return manager;
        }

        /* Component helpers */
        public void AddComponent(CoreComponent component) {
            components.Add(component);
        }

        /* Transform helpers */
        public static string GetTransformName(CoreTransforms coreTransform) {
            return Instance.coreTransformNames.ContainsKey(coreTransform) ? Instance.coreTransformNames[coreTransform] : null;
        }

        public static Transform GetTransform(CoreTransforms coreTransform) {
            string transformName = GetTransformName(coreTransform);
            // Returns null until VerifyTransforms has recorded the name, including the gap between
            // the reset in OnSceneChanged and the re-verification.
            return Instance.coreTransforms.ContainsKey(transformName) ? Instance.coreTransforms[transformName] : null;
        }

        /* Level loading */
		void OnLevelWasLoaded(int sceneIndex) {
			// The check avoids processing the same change twice when an Instance access has
			// already handled it.
			if(HasSceneChanged) {
				OnSceneChanged();
			}
		}

		private void OnSceneChanged() {
            // Scene changes outside play mode are ignored.
            if(!Application.isPlaying) return;

            Debug.Log("--- Scene changed to " + Application.loadedLevelName + " ---");
            // Updating the index first stops nested Instance accesses from rerunning this handler,
            // such as those made through Manager.Instance in managers' OnSceneChanged.
            lastSceneIndex = Application.loadedLevel;
            IsExiting = false;

            // Transform references are gathered again because objects from the previous scene are
            // gone, and components created there are no longer updated.
            coreTransforms = new Dictionary<string, Transform>();
            components.Clear();

            // Scene managers must be unregistered before the new scene registers its own, or the
            // already-registered check would skip them; SceneManagers must exist before they are
            // parented under it.
            UnloadAwesomeScene();
            VerifyTransforms();
            LoadAwesomeScene();

            Debug.Log("--- Scene change processed ---");
        }

        private void LoadAwesomeScene() {
            AwesomeScene awesomeScene = FindObjectOfType<AwesomeScene>();
            // When the scene has no AwesomeScene, no scene managers are registered and the
            // AwesomeScene property stays null.
            if(awesomeScene != null) {
                LoadAwesomeScene(awesomeScene);
            }
        }

        private void LoadAwesomeScene(AwesomeScene awesomeScene) {
            // Load non-existing manager instances from provided AwesomeScene
            foreach(Managers.ManagerHandle managerInstance in awesomeScene.managerInstances) {
                Type managerType = managerInstance.GetType();

                // The first registration of a type wins, so a scene manager matching a core
                // manager's type is skipped and not recorded for unloading.
                if(managerInstances.ContainsKey(managerType)) {
                    Debug.LogWarning("Ignoring AwesomeScene manager instance \"" + managerInstance.name + "\" because it has " +
                                     "already been registered.");
                    continue;
                }

                Managers.ManagerHandle managerInstanceComponent = managerInstance.GetComponent<Managers.ManagerHandle>();
                // Scene managers are parented under SceneManagers, which is not marked persistent
                // in this class.
                managerInstanceComponent.transform.parent = GetTransform(CoreTransforms.SceneManagers);

                sceneManagerInstances.Add(managerType);
                managerInstances[managerType] = managerInstanceComponent;
            }

            // Let existing managers know that the scene has changed
            AwesomeScene = awesomeScene;
            // Only managers matching the core prefab types are notified here; scene-only managers
            // do not receive OnSceneChanged from this loop.
            foreach(Managers.ManagerHandle manager in this.managers) {
                Managers.ManagerHandle mgrInst = managerInstances[manager.GetType()];
                if(mgrInst != null) {
                    mgrInst.OnSceneChanged();
                }
            }

            Debug.Log("AwesomeScene of scene \"" + Application.loadedLevelName + "\" loaded.");
        }

        private void UnloadAwesomeScene() {
            foreach(Type managerType in sceneManagerInstances) {
                bool success = managerInstances.Remove(managerType);
                // Removal fails when a type is no longer registered, and that case is logged.
                Debug.Log(success ? "Unloaded " + managerType + "." : "Failed to unload " + managerType +".");
            }
            sceneManagerInstances.Clear();

            this.AwesomeScene = null;
        }

		public void LoadMainMenu() {
			Reset();
			LoadLevel("MainMenu");
		}

        public void ReloadLevel() {
            Reset();
            LoadLevel(Application.loadedLevelName);
        }

        public void LoadLevel(string levelName) {
            // IsExiting stays true until the next OnSceneChanged resets it.
            IsExiting = true;
            // Unpausing matters because the loading scene waits with WaitForSeconds, which uses
            // scaled time and would never finish at a time scale of 0.
            Reset();

			// Load the LoadingScene first and pass it the level name of the scene that should be loaded next
			PendingScene = levelName;
			// The loading scene is opened synchronously, and its SceneLoadingManager reads
			// PendingScene to continue.
			Application.LoadLevel(LoadingScene);
        }

		public void RestartLevel() {
			LoadLevel(Application.loadedLevelName);
		}

        public void SetPaused(bool paused) {
            // Unpausing always sets the scale to 1, replacing any other scale that was set before
            // pausing.
            Time.timeScale = paused ? 0f : 1f;
        }

        /// <summary>
        /// Returns if the game currently runs on a tablet.
        /// </summary>
        public bool IsTablet() {
            // Only mobile platforms that report a screen density are measured; every other case
            // counts as not a tablet.
            if(Screen.dpi > 0 && (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)) {
                // For example, 1536x2048 pixels at 264 dpi gives 5.82 by 7.76 inches, a diagonal
                // of about 9.7, so it counts as a tablet; 1080x1920 at 440 dpi gives about 5.0, so
                // it does not.
                float width  = Screen.width / Screen.dpi;
                float height = Screen.height / Screen.dpi;
                
                double diagonalInInches = Mathf.Sqrt(Mathf.Pow(width, 2) + Mathf.Pow(height, 2));
                if(diagonalInInches >= 6) {
                    return true;
                } else {
                    return false;
                }
            } else {
                return false;
            }
        }

        private void Reset() {
            IsPaused = false;
        }

        public static void Quit() {
            Application.Quit();
        }
    }
}
