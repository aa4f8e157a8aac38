/*
 * Hands out pooled copies of prefabs and takes them back, keeping one GameObjectPool per prefab in
 * poolsByPrefab and a reverse map from each instance to its pool in poolsByInstance. Pools are
 * built in AwakeManager from the inspector lists, or on the first GetInstance of an unknown
 * prefab. Dispose returns an instance at once or after a delay. Delays sit in a linked list that
 * Update counts down each frame, nodesByInstance finds a pending node by its instance, and spent
 * nodes go onto emptyNodes for reuse.
 */
using System.Collections.Generic;
using ZalvaTor.Core.Managers;
using UnityEngine;

namespace ZalvaTor.Core.Pooling
{
	public class PoolingManager : Manager<PoolingManager>
	{

		#region Fields
		/// <summary>
		/// A pending delayed return: the instance and its remaining seconds, stored as a value
		/// inside a linked list node.
		/// </summary>
		private struct DisposeDelay
		{
			public DisposeDelay( GameObject instance, float delay )
			{
				Instance = instance;
				Delay = delay;
			}

			public float Delay;
			public GameObject Instance;
		}

		private Dictionary<GameObject, GameObjectPool> poolsByPrefab;
		private Dictionary<GameObject, GameObjectPool> poolsByInstance;

		public List<GameObject> PrefabsToPool;
		public List<int> PoolSizes;

		private LinkedList<DisposeDelay> disposeDelays;
		/// <summary>
		/// Nodes whose delay has run out, kept so later delayed Dispose calls reuse them instead of
		/// allocating new nodes.
		/// </summary>
		private Stack<LinkedListNode<DisposeDelay>> emptyNodes;
		/// <summary>
		/// Lets StopDispose find and unlink a pending delay without walking the list; a second
		/// delayed Dispose of the same instance replaces the pending delay.
		/// </summary>
		private Dictionary<GameObject, LinkedListNode<DisposeDelay>> nodesByInstance;

		private string warningInstanceNotRegistered = "Unable to dispose of GameObject, because it hasn't been registered in the GameObjectPool.";
		private string warningPrefabAlreadyRegistered = "The prefab has already been registered.";
		#endregion

		#region Properties

		public GameObject Pools { get; private set; }

		#endregion

		#region Monobehaviour Methods

		private void Update( )
		{
			UpdateDisposeDelays();
		}

		#endregion

		#region Manager methods

		protected override void AwakeManager( )
		{
			poolsByPrefab = new Dictionary<GameObject, GameObjectPool>();
			poolsByInstance = new Dictionary<GameObject, GameObjectPool>();
			disposeDelays = new LinkedList<DisposeDelay>();
			emptyNodes = new Stack<LinkedListNode<DisposeDelay>>();
			nodesByInstance = new Dictionary<GameObject, LinkedListNode<DisposeDelay>>();

			Pools = new GameObject( "Pools" );
			Pools.transform.parent = this.transform;
			
			for( int i = 0; i < PrefabsToPool.Count; i++ )
			{
				GameObject prefab = PrefabsToPool[ i ];
				// PoolSizes is matched to PrefabsToPool by index: with three prefabs and two
				// sizes, indexes 0 and 1 take their sizes and index 2 falls back to 5.
				int size = i <= PoolSizes.Count - 1 ? PoolSizes[ i ] : 5;

				RegisterPrefab( prefab, (ushort) size, true );
			}
		}

		public bool ContainsPrefab( GameObject prefab )
		{
			return poolsByPrefab.ContainsKey( prefab );
		}

		public bool ContainsInstance( GameObject instance )
		{
			return poolsByInstance.ContainsKey( instance );
		}

		public void RegisterPrefab( GameObject prefab )
		{
			RegisterPrefab( prefab, 10, true );
		}

		/// <summary>
		/// A prefab that is already registered keeps its existing pool; the call only logs, and the
		/// new count and autoExpand are ignored.
		/// </summary>
		public void RegisterPrefab( GameObject prefab, uint instanceCount, bool autoExpand )
		{
			if( ContainsPrefab( prefab ) )
			{
				Debug.Log( warningPrefabAlreadyRegistered );
				return;
			}
			poolsByPrefab.Add( prefab, new GameObjectPool( this, prefab, instanceCount, autoExpand ) );
		}

		/// <summary>
		/// Overwrites any earlier entry, so an instance maps to the last pool given for it; both
		/// Dispose overloads route instances back through this map.
		/// </summary>
		public void RegisterInstance( GameObject instance, GameObjectPool pool )
		{
			poolsByInstance[ instance ] = pool;
		}

		public GameObject GetInstance( GameObject prefab )
		{
			return GetInstance( prefab, Vector3.zero, Quaternion.identity );
		}

		/// <summary>
		/// An unknown prefab is registered on the spot with 10 instances and auto-expand, then
		/// served like any other.
		/// </summary>
		public GameObject GetInstance( GameObject prefab, Vector3 position, Quaternion rotation )
		{
			if( !ContainsPrefab( prefab ) )
			{
				RegisterPrefab( prefab );
				Debug.LogWarning( "Lazy loading GameObject \"" + prefab.name + "\". Please make sure your GameObject/Prefab has been added to the GameObjectPooler before starting the game to avoid hickups." );
			}
			GameObjectPool pool = poolsByPrefab[ prefab ];
			GameObject nextInstance = pool.GetNext();
			if( nextInstance != null )
			{
				nextInstance.transform.position = position;
				nextInstance.transform.rotation = rotation;
			}
			return nextInstance;
		}

		public void Dispose( GameObject instance )
		{
			if( !ContainsInstance( instance ) )
			{
				Debug.LogWarning( warningInstanceNotRegistered );
				return;
			}

			// A pending delayed release would otherwise fire on the instance's next user.
			if( nodesByInstance.ContainsKey( instance ) )
				StopDispose( instance );

			GameObjectPool pool = poolsByInstance[ instance ];
			pool.Dispose( instance );
		}

		/// <summary>
		/// The delay is in seconds and is reduced by Time.deltaTime, so it follows Time.timeScale;
		/// a delay of zero or less still waits for the next Update.
		/// </summary>
		public void Dispose( GameObject instance, float delay )
		{
			if( !ContainsInstance( instance ) )
			{
				Debug.LogWarning( warningInstanceNotRegistered );
				return;
			}

			if( nodesByInstance.ContainsKey( instance ) )
				StopDispose( instance );

			DisposeDelay dd = new DisposeDelay( instance, delay );

			LinkedListNode<DisposeDelay> node;
			if( emptyNodes.Count > 0 )
			{
				node = emptyNodes.Pop();
				node.Value = dd;
			}
			else
			{
				node = new LinkedListNode<DisposeDelay>( dd );
			}

			disposeDelays.AddLast( node );
			nodesByInstance[ instance ] = node;
		}

		/// <summary>
		/// Cancels only the pending delayed return; the instance is left as it is and is not
		/// returned to its pool.
		/// </summary>
		public void StopDispose( GameObject instance )
		{
			if( !nodesByInstance.ContainsKey( instance ) )
			{
				Debug.LogWarning( "Unable to stop dispose of \"" + instance.name + "\" because it's not being disposed (anymore)." );
				return;
			}

			LinkedListNode<DisposeDelay> node = nodesByInstance[ instance ];
			disposeDelays.Remove( node );
			nodesByInstance.Remove( instance );
		}

		private void UpdateDisposeDelays( )
		{
			// Next is read before any removal because a node that has been removed no longer links
			// to its neighbour.
			for( LinkedListNode<DisposeDelay> node = disposeDelays.First; node != null; )
			{
				LinkedListNode<DisposeDelay> next = node.Next;
				DisposeDelay dd = node.Value;
				// DisposeDelay is a struct, so the value is copied out, changed and written back;
				// Delay cannot be changed through node.Value directly.
				dd.Delay -= Time.deltaTime;
				node.Value = dd;

				if( dd.Delay <= 0 )
				{
					// The node leaves the list and the map before OnDisposeDelayReached pushes it
					// onto emptyNodes, so a node is unlinked by the time it is reused.
					disposeDelays.Remove( node );
					nodesByInstance.Remove( dd.Instance );
					OnDisposeDelayReached( node );
				}
				node = next;
			}
		}

		private void OnDisposeDelayReached( LinkedListNode<DisposeDelay> delayNode )
		{
			DisposeDelay dd = delayNode.Value;

			GameObjectPool pool = poolsByInstance[ dd.Instance ];
			pool.Dispose( dd.Instance );

			dd.Delay = 0;
			emptyNodes.Push( delayNode );
		}
		#endregion
	}
}
