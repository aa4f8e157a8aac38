/*
 * Base for objects a Controller can take over: Enter and Leave are the hooks it calls when control
 * changes, and Unity collision callbacks are forwarded as the OnContact, OnContactStay and
 * OnContactLost events.
 */
using UnityEngine;

namespace ZalvaTor.Gameplay
{
	public abstract class Controllable : MonoBehaviour
	{
		#region Events

		public delegate void CollisionEventHandler( Collision collision );

		public event CollisionEventHandler OnContact;
		public event CollisionEventHandler OnContactStay;
		public event CollisionEventHandler OnContactLost;

		#endregion

		#region Methods

		public virtual void Enter( )
		{
		}

		public virtual void Leave( )
		{
		}

		protected virtual void Awake( )
		{
		}

		/// <summary>
		/// Overrides must call base, or the events stop firing.
		/// </summary>
		protected virtual void OnCollisionEnter( Collision collision )
		{
			if( OnContact != null )
				OnContact( collision );
		}

		protected virtual void OnCollisionStay( Collision collision )
		{
			if( OnContactStay != null )
				OnContactStay( collision );
		}

		protected virtual void OnCollisionExit( Collision collision )
		{
			if( OnContactLost != null )
				OnContactLost( collision );
		}

		#endregion
	}
}
