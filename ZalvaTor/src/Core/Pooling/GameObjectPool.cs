/*
 * Pools inactive clones of one prefab under a Root object placed below the pooler's Pools object.
 * Each instance gets one linked-list node when created, and that node moves between the emptyNodes
 * stack while free and occupiedTimeSorted, oldest first, while in use. The available and occupied
 * sets give quick membership checks. GetNext hands out a free instance; when none is free it grows
 * by ExpandSize if AutoExpand is set, or otherwise recycles the longest-held instance. Dispose
 * hands an instance back and deactivates it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalvaTor.Core.Pooling {
    public class GameObjectPool {
        public bool AutoExpand;
        /// <summary>
        /// Half of the initial size, so 10 instances expand by 5 at a time, and at least 1.
        /// </summary>
        public uint ExpandSize;
        public GameObject Root { get; private set; }

        private GameObject prefab;
        private PoolingManager pooler;
        /// <summary>
        /// Counts instances created so far; the constructor does not assign it, so it starts at 0
        /// and Expand adds to it.
        /// </summary>
        private uint maxInstances;
        private HashSet<GameObject> occupied            = new HashSet<GameObject>();
        private HashSet<GameObject> available           = new HashSet<GameObject>();
        private LinkedList<GameObject> occupiedTimeSorted            = new LinkedList<GameObject>();
        private Dictionary<GameObject, LinkedListNode<GameObject>> nodesByInstance                      = new Dictionary<GameObject, LinkedListNode<GameObject>>();

        /// <summary>
        /// Stack for empty nodes, to recycle nodes and prevent new allocations (and thus thrash)
        /// </summary>
        public Stack<LinkedListNode<GameObject>> emptyNodes = new Stack<LinkedListNode<GameObject>>();

        public GameObjectPool(PoolingManager pooler, GameObject prefab, uint maxInstances, bool autoExpand) {
            this.pooler = pooler;
            this.prefab = prefab;
            // ExpandSize is computed from the parameter, while the field of the same name is left
            // at 0.
            this.ExpandSize = System.Math.Max(maxInstances / 2, 1);

            // Build pooling hierarchy structure
            Root = new GameObject(prefab.name);
            Root.transform.parent = pooler.Pools.transform;

            // Build pool
            AutoExpand = autoExpand;
            // The constructor's argument is passed through as the initial batch size.
            Expand(maxInstances);
        }

        private void Expand() {
            Debug.Log("Expanding pool for \"" + prefab.name + "\".");
            Expand(ExpandSize);
        }

        private void Expand(uint size) {
            for(int i = 0; i < size; i++) {
                // Create instance
                GameObject instance = Object.Instantiate(prefab) as GameObject;
                instance.SetActive(false);
                // Numbering continues from the count so far: an initial size of 10 yields #0 to
                // #9, and a later expansion by 5 yields #10 to #14.
                instance.name = instance.name + "#" + (maxInstances + i);
                instance.transform.parent = Root.transform;

                // Push into available pool
                available.Add(instance);

                // Create node for available stack
                LinkedListNode<GameObject> node = new LinkedListNode<GameObject>(instance);
                // Because free nodes sit on a stack, the most recently created or disposed
                // instance is handed out first.
                emptyNodes.Push(node);
                nodesByInstance[instance] = node;

                // Register instance
                pooler.RegisterInstance(instance, this);
            }

            // The field is raised only after the loop, so every name in this batch uses the same
            // base.
            maxInstances += size;
        }

        public GameObject GetNext() {
            GameObject instance = null;

            if(available.Count == 0) {
                if(AutoExpand) {
                    Expand();
                    instance = GetFirstAvailable();
                } else {
                    // Without AutoExpand, an exhausted pool takes back the instance that has been
                    // out the longest, even though its holder may still be using it.
                    instance = GetForceRecycledNode();
                }
            } else {
                instance = GetFirstAvailable();
            }

			// Deactivating and then activating makes Unity run OnDisable and OnEnable even for a
			// recycled, already active instance, so it resets like a fresh one.
			instance.SetActive(false);
			instance.SetActive(true);

            // Move from available to occupied
            available.Remove(instance);
            occupied.Add(instance);

            return instance;
        }

        private GameObject GetFirstAvailable() {
            if(emptyNodes.Count > 0) {
                // The instance comes from the popped node, not from the available set, which only
                // tracks membership.
                LinkedListNode<GameObject> node = emptyNodes.Pop();
                GameObject instance = node.Value;
                occupiedTimeSorted.AddLast(node);

                return instance;
            } else {
                return null;
            }
        }

        private GameObject GetForceRecycledNode() {
            LinkedListNode<GameObject> firstNode = occupiedTimeSorted.First;
            GameObject firstInstance = firstNode.Value;
            // Moving the oldest node to the end marks it as the most recently handed out.
            occupiedTimeSorted.RemoveFirst();
            occupiedTimeSorted.AddLast(firstNode);

            pooler.StopDispose(firstInstance);

            return firstInstance;
        }

        public void Dispose(GameObject instance) {
            // A second Dispose of the same instance, or one that was never handed out, is logged
            // and ignored.
            if(!occupied.Contains(instance)) {
                Debug.LogWarning("Trying to dispose of an object that is already disposed. Ignoring.");
                return;
            }

            occupied.Remove(instance);
            available.Add(instance);

            LinkedListNode<GameObject> node = nodesByInstance[instance];
            occupiedTimeSorted.Remove(node);
            // The node returns to the free stack, so this instance is the next one GetNext hands
            // out.
            emptyNodes.Push(node);
            
            instance.SetActive(false);
        }
    }
}
