// Stand-in for the game engine's player loop: scenes registered and loaded by the host, the
// lifecycle messages of behaviours, coroutines, prefab cloning, destruction, and the host's side of
// input, screen and time. This is what a host program calls to run the scripts; there is no
// renderer. Plain C#, written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Game objects of the loaded scenes, oldest first; prefabs are not among them.
        /// </summary>
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<string> sceneNames = new List<string>();
        private static readonly List<Action> sceneBuilders = new List<Action>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static List<GameObject> held;
        private static int assetDepth;
        private static string pendingLevel;
        private static AsyncOperation pendingOperation;
        private static float sceneTime;
        private static float fixedTime;
        private static int frame;

        internal static float unscaledTime;
        internal static bool quitRequested;

        /// <summary>
        /// Seconds of simulated time in one frame.
        /// </summary>
        private const float FrameTime = 0.02f;

        public static bool HasQuit { get { return quitRequested; } }

        /// <summary>
        /// The labels the scripts drew with GUI.Label in the last frame.
        /// </summary>
        public static IList<string> Labels { get { return GUI.labels.AsReadOnly(); } }

        /// <summary>
        /// Live game objects of the loaded scenes, oldest first.
        /// </summary>
        public static IList<GameObject> Objects { get { return objects.AsReadOnly(); } }

        /// <summary>
        /// Clears everything for a new run: objects, scenes, input, time and preferences (loaded
        /// again from the file, where one is named).
        /// </summary>
        public static void Reset(int width, int height, float dpi, string prefsFile)
        {
            foreach (GameObject go in objects.ToArray())
                DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            sceneNames.Clear();
            sceneBuilders.Clear();
            Physics.Clear();
            Input.axes.Clear();
            Input.keysDown.Clear();
            Input.touches.Clear();
            Input.tilt = Vector3.zero;
            GUI.labels.Clear();
            pendingLevel = null;
            quitRequested = false;
            sceneTime = 0;
            fixedTime = 0;
            unscaledTime = 0;
            Time.time = 0;
            Time.deltaTime = 0;
            Time.timeScale = 1;
            AudioListener.volume = 1;
            Random.generator = new System.Random(0);
            Screen.width = width;
            Screen.height = height;
            Screen.dpi = dpi;
            PlayerPrefs.Load(prefsFile);
            Application.loadedLevel = -1;
            Application.loadedLevelName = "";
        }

        /// <summary>
        /// Registers a scene under its name; its index is its place in the order of registration.
        /// The builder makes the scene's objects, whose lifecycle waits until all are in place.
        /// </summary>
        public static void RegisterScene(string name, Action build)
        {
            sceneNames.Add(name);
            sceneBuilders.Add(build);
        }

        /// <summary>
        /// Makes a prefab: objects made inside are assets outside any scene, with no lifecycle.
        /// </summary>
        public static T Asset<T>(Func<T> make)
        {
            assetDepth++;
            try
            {
                return make();
            }
            finally
            {
                assetDepth--;
            }
        }

        /// <summary>
        /// Loads the registered scene at once: the objects not kept across loads go, the scene is
        /// built, woken, and told OnLevelWasLoaded.
        /// </summary>
        public static void LoadLevel(string name)
        {
            int index = sceneNames.IndexOf(name);
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null && !go.persistent)
                    DestroyNow(go);
            }
            Application.loadedLevel = index;
            Application.loadedLevelName = name;

            held = new List<GameObject>();
            try
            {
                sceneBuilders[index]();
            }
            finally
            {
                List<GameObject> built = held;
                held = null;
                foreach (GameObject go in built)
                    go.state = GameObject.State.Live;
                foreach (GameObject go in built)
                {
                    if (!go.destroyed && go.activeInHierarchy)
                        WakeObject(go);
                }
            }

            foreach (MonoBehaviour behaviour in Behaviours(true))
                Send(behaviour, "OnLevelWasLoaded", index);
        }

        internal static AsyncOperation RequestLoad(string name)
        {
            if (!sceneNames.Contains(name))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return new AsyncOperation();
            }
            pendingLevel = name;
            pendingOperation = new AsyncOperation();
            return pendingOperation;
        }

        /// <summary>
        /// One frame: fixed steps with physics, Update, coroutines, LateUpdate, OnGUI, then the
        /// destroys and the level load that the frame asked for.
        /// </summary>
        public static void Step()
        {
            frame++;
            // Every frame adds exactly 0.02 seconds of unscaled time, so a run repeats frame for
            // frame; in Unity the frame time follows how long each real frame took.
            unscaledTime += FrameTime;
            float scaled = FrameTime * Time.timeScale;
            sceneTime += scaled;

            while (fixedTime + Time.fixedDeltaTime <= sceneTime + 1e-5f)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Time.time = fixedTime;
                RunStarts();
                SendAll("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }

            Time.deltaTime = scaled;
            Time.time = sceneTime;
            RunStarts();
            SendAll("Update");
            RunCoroutines();
            SendAll("LateUpdate");
            GUI.labels.Clear();
            // OnGUI runs once a frame here; Unity calls it at least twice a frame, once to lay out
            // and once to repaint, and again for each input event.
            SendAll("OnGUI");

            foreach (Object obj in destroyQueue.ToArray())
                DestroyNow(obj);
            destroyQueue.Clear();

            Input.keysDown.Clear();
            for (int i = Input.touches.Count - 1; i >= 0; i--)
            {
                Touch touch = Input.touches[i];
                if (touch.phase == TouchPhase.Ended)
                {
                    Input.touches.RemoveAt(i);
                    continue;
                }
                touch.phase = TouchPhase.Stationary;
                Input.touches[i] = touch;
            }

            if (pendingLevel != null)
            {
                string level = pendingLevel;
                AsyncOperation operation = pendingOperation;
                pendingLevel = null;
                LoadLevel(level);
                operation.isDone = true;
            }
        }

        /// <summary>
        /// Steps frames until the given seconds of simulated time have passed.
        /// </summary>
        public static void Wait(float seconds)
        {
            for (float t = 0; t < seconds - 1e-4f && !quitRequested; t += FrameTime)
                Step();
        }

        public static void SetAxis(string name, float value) { Input.axes[name] = value; }
        public static void PressKey(KeyCode key) { Input.keysDown.Add(key); }
        public static void SetTilt(Vector3 acceleration) { Input.tilt = acceleration; }

        /// <summary>
        /// A finger goes down, moves or lifts at a screen point; Began, Moved and Ended last one
        /// frame.
        /// </summary>
        public static void SetTouch(TouchPhase phase, Vector2 position)
        {
            Input.touches.Clear();
            Input.touches.Add(new Touch { fingerId = 0, phase = phase, position = position });
        }

        /// <summary>
        /// Sends OnApplicationPause to every behaviour, as the device does going to the background
        /// and back.
        /// </summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour behaviour in Behaviours(true))
                Send(behaviour, "OnApplicationPause", paused);
        }

        /// <summary>
        /// Ends the run: OnApplicationQuit to every behaviour, and the preferences saved.
        /// </summary>
        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in Behaviours(true))
                Send(behaviour, "OnApplicationQuit");
            // After OnApplicationQuit the objects stay in place and get no OnDisable or OnDestroy;
            // Unity destroys the loaded objects on quitting and sends them both.
            PlayerPrefs.Save();
            quitRequested = true;
        }

        internal static void Register(GameObject go)
        {
            if (assetDepth > 0)
            {
                go.state = GameObject.State.Asset;
                return;
            }
            go.state = held != null ? GameObject.State.Held : GameObject.State.Live;
            objects.Add(go);
            if (held != null)
                held.Add(go);
        }

        private static IEnumerable<MonoBehaviour> Behaviours(bool enabledOnly)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour behaviour = c as MonoBehaviour;
                    if (behaviour != null && behaviour.awoken && !behaviour.destroyed && (!enabledOnly || behaviour.enabled))
                        yield return behaviour;
                }
            }
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour behaviour in Behaviours(true))
            {
                if (behaviour.started || !behaviour.enabled || !behaviour.gameObject.activeInHierarchy)
                    continue;
                behaviour.started = true;
                Send(behaviour, "Start");
            }
        }

        /// <summary>
        /// Sends the message to the behaviours that were enabled and active when the pass began
        /// and still are.
        /// </summary>
        private static void SendAll(string message)
        {
            foreach (MonoBehaviour behaviour in new List<MonoBehaviour>(Behaviours(true)))
            {
                if (behaviour.started && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                    Send(behaviour, message);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            MethodInfo found;
            if (methods.TryGetValue((type, name, parameterCount), out found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(AnyInstance))
                {
                    if (method.Name == name && method.GetParameters().Length == parameterCount)
                    {
                        found = method;
                        break;
                    }
                }
                if (found != null)
                    break;
            }
            methods[(type, name, parameterCount)] = found;
            return found;
        }

        /// <summary>
        /// Calls the message on the behaviour if its type has it; an exception is logged and the
        /// frame goes on.
        /// </summary>
        internal static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), message, args.Length);
            if (method == null)
                return;
            try
            {
                method.Invoke(behaviour, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(message + " of " + behaviour.GetType().Name + " on " + behaviour.name + ": " + e.InnerException);
            }
        }

        /// <summary>
        /// Sends a physics message to the behaviours of the collider's body, or of the collider's
        /// own object where it has no body.
        /// </summary>
        internal static void SendToBody(Collider collider, string message, object arg)
        {
            Rigidbody body = collider.attachedRigidbody;
            GameObject target = body != null ? body.gameObject : collider.gameObject;
            foreach (Component c in target.components.ToArray())
            {
                MonoBehaviour behaviour = c as MonoBehaviour;
                if (behaviour != null && behaviour.awoken && !behaviour.destroyed)
                    Send(behaviour, message, arg);
            }
        }

        internal static void Wake(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour == null || behaviour.destroyed || !behaviour.gameObject.activeInHierarchy)
                return;
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.onEnableSent && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.onEnableSent = true;
                Send(behaviour, "OnEnable");
            }
        }

        /// <summary>
        /// Awake for the behaviours of the object and its active children first, then OnEnable
        /// for them, so a behaviour enabled can use its children.
        /// </summary>
        private static void WakeObject(GameObject go)
        {
            List<MonoBehaviour> woken = new List<MonoBehaviour>();
            // Unlike Unity, which sends each script its OnEnable straight after that script's own
            // Awake, here every Awake in the tree runs before any OnEnable.
            AwakeTree(go, woken);
            foreach (MonoBehaviour behaviour in woken)
                Wake(behaviour);
        }

        private static void AwakeTree(GameObject go, List<MonoBehaviour> woken)
        {
            if (go.state != GameObject.State.Live)
                return;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour behaviour = c as MonoBehaviour;
                if (behaviour == null || behaviour.destroyed || !go.activeInHierarchy)
                    continue;
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Send(behaviour, "Awake");
                }
                woken.Add(behaviour);
            }
            foreach (Transform child in go.transform)
            {
                if (!go.destroyed && go.activeInHierarchy && child.gameObject.activeSelf)
                    AwakeTree(child.gameObject, woken);
            }
        }

        private static void SleepObject(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour behaviour = c as MonoBehaviour;
                if (behaviour == null)
                    continue;
                StopCoroutines(behaviour, co => true);
                if (behaviour.onEnableSent)
                {
                    behaviour.onEnableSent = false;
                    Send(behaviour, "OnDisable");
                }
            }
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf)
                    SleepObject(child.gameObject);
            }
        }

        internal static void OnActivityChanged(GameObject go, bool wasActive)
        {
            if (go.state != GameObject.State.Live || go.destroyed)
                return;
            bool isActive = go.activeInHierarchy;
            if (isActive && !wasActive)
                WakeObject(go);
            else if (!isActive && wasActive)
                SleepObject(go);
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            MonoBehaviour script = behaviour as MonoBehaviour;
            if (script == null || !script.awoken || script.gameObject.state != GameObject.State.Live || !script.gameObject.activeInHierarchy)
                return;
            if (script.enabled && !script.onEnableSent)
            {
                script.onEnableSent = true;
                Send(script, "OnEnable");
            }
            else if (!script.enabled && script.onEnableSent)
            {
                script.onEnableSent = false;
                Send(script, "OnDisable");
            }
        }

        internal static void DestroyLater(Object obj)
        {
            if (obj != null)
                destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
                return;
            GameObject go = obj as GameObject;
            if (go == null)
            {
                Component component = obj as Component;
                if (component == null)
                {
                    obj.destroyed = true;
                    return;
                }
                // Destroying a Transform takes its whole game object here; Unity refuses to
                // destroy a Transform, logs an error and leaves the object in place.
                if (component is Transform)
                {
                    DestroyNow(component.gameObject);
                    return;
                }
                Retire(component);
                component.gameObject.components.Remove(component);
                return;
            }

            foreach (Component c in go.components.ToArray())
                Retire(c);
            foreach (Transform child in go.transform)
                DestroyNow(child.gameObject);
            go.destroyed = true;
            go.transform.destroyed = true;
            if (go.transform.parent != null)
                go.transform.parent.children.Remove(go.transform);
            objects.Remove(go);
        }

        private static void Retire(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && behaviour.awoken)
            {
                StopCoroutines(behaviour, c => true);
                if (behaviour.onEnableSent)
                {
                    behaviour.onEnableSent = false;
                    Send(behaviour, "OnDisable");
                }
                Send(behaviour, "OnDestroy");
            }
            component.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine coroutine in coroutines)
            {
                if (coroutine.owner == (object)owner && match(coroutine))
                    coroutine.done = true;
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.done || coroutine.yieldFrame >= frame)
                    continue;
                // Only WaitForSeconds and AsyncOperation hold a coroutine back here; any other
                // yielded value resumes it on the next frame, whereas Unity waits for a yielded
                // Coroutine to finish and resumes after WaitForEndOfFrame later in the same frame.
                if (coroutine.waitingFor is WaitForSeconds && Time.time < coroutine.resumeTime)
                    continue;
                AsyncOperation operation = coroutine.waitingFor as AsyncOperation;
                if (operation != null && !operation.isDone)
                    continue;
                Advance(coroutine);
            }
            coroutines.RemoveAll(c => c.done);
        }

        private static void Advance(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError("Coroutine of " + coroutine.owner.GetType().Name + ": " + e);
                more = false;
            }
            if (!more)
            {
                coroutine.done = true;
                return;
            }
            coroutine.yieldFrame = frame;
            coroutine.waitingFor = coroutine.routine.Current;
            WaitForSeconds wait = coroutine.waitingFor as WaitForSeconds;
            if (wait != null)
                coroutine.resumeTime = Time.time + wait.seconds;
        }

        /// <summary>
        /// Copies the whole hierarchy of a game object, or of a component's object, and returns
        /// the copy of what was given.
        /// </summary>
        internal static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> made = new List<GameObject>();
            int savedDepth = assetDepth;
            List<GameObject> savedHeld = held;
            bool live = assetDepth == 0 && held == null;
            if (live)
                held = new List<GameObject>();
            GameObject copy;
            try
            {
                copy = CopyTree(source, null, map, made);
            }
            finally
            {
                held = savedHeld;
            }
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map, pair.Key.GetType(), typeof(Component));
            }
            copy.name = source.name + "(Clone)";
            if (placed)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            if (live)
            {
                foreach (GameObject go in made)
                    go.state = GameObject.State.Live;
                if (copy.activeInHierarchy)
                    WakeObject(copy);
            }
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<GameObject> made)
        {
            GameObject copy = new GameObject(source.name);
            made.Add(copy);
            if (!source.activeSelf)
                copy.SetActive(false);
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (parent != null)
                copy.transform.SetParent(parent, false);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                    continue;
                Component component = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(component);
                map[c] = component;
            }
            foreach (Transform child in source.transform)
                CopyTree(child.gameObject, copy.transform, map, made);
            return copy;
        }

        private static bool IsSerialized(FieldInfo field)
        {
            // Readonly fields pass this test here and are copied into the clone; Unity's
            // serializer skips them, so in Unity a clone's readonly field keeps what its
            // constructor gave.
            if (field.IsStatic || field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType))
                return false;
            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        /// <summary>
        /// Copies the public and serialized fields as the engine's serializer does: lists, arrays and
        /// serializable classes by value, references into the copied hierarchy to their copies.
        /// </summary>
        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, Type type, Type stop)
        {
            for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(AnyInstance))
                {
                    if (!IsSerialized(field))
                        continue;
                    object value;
                    if (TryCopyValue(field.GetValue(source), field.FieldType, map, out value))
                        field.SetValue(target, value);
                }
            }
        }

        private static bool TryCopyValue(object value, Type type, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            // Two cases differ from Unity here: any struct is copied whole, where Unity copies a
            // custom struct only if it is marked Serializable, and a null reference to a
            // serializable class stays null, where Unity fills it with a new default instance.
            if (value == null || type.IsValueType || value is string)
                return true;
            Object reference = value as Object;
            if (reference != null)
            {
                Object mapped;
                if (map.TryGetValue(reference, out mapped))
                    copy = mapped;
                return true;
            }
            Array array = value as Array;
            if (array != null)
            {
                // Arrays of arrays or of lists are copied here too; Unity does not serialize
                // nested collections, so there such a field keeps what the clone's constructor
                // gave.
                Type element = type.GetElementType();
                Array copied = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item;
                    if (TryCopyValue(array.GetValue(i), element, map, out item))
                        copied.SetValue(item, i);
                }
                copy = copied;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                IList copied = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object itemCopy;
                    // An item that can't be copied becomes null and the list keeps its length;
                    // Unity does not serialize a list of such a type at all, so its clone keeps
                    // its own constructor's list.
                    copied.Add(TryCopyValue(item, element, map, out itemCopy) ? itemCopy : null);
                }
                copy = copied;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract)
            {
                // The copy takes the value's runtime type; Unity serializes by the field's
                // declared type, so a subclass instance held in such a field comes back there as
                // the base class.
                Type actual = value.GetType();
                copy = actual.GetConstructor(AnyInstance & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(actual, true)
                    : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(actual);
                CopyFields(value, copy, map, value.GetType(), null);
                return true;
            }
            return false;
        }
    }
}
