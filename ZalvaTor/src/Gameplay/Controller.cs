using UnityEngine;

namespace ZalvaTor.Gameplay
{
	public class Controller : MonoBehaviour
	{
		#region Fields

		private Controllable controllable;
		public bool ProcessInput = true;

		#endregion

		#region Properties

		public Controllable Controllable
		{
			get { return controllable; }
			set { SetControllable( value ); }
		}

		#endregion

		#region Methods

		protected virtual void Update( )
		{
			// Input is only read while a controllable is assigned and ProcessInput is set.
			if( Controllable && ProcessInput )
			{
				UpdateInput();
			}
		}

		protected virtual void UpdateInput( )
		{
		}

		public virtual Transform GetTransform( )
		{
			if( controllable )
			{
				return controllable.transform;
			}
			return transform;
		}

		/// <summary>
		/// The old controllable gets Leave before the new one gets Enter. Passing null only leaves
		/// the old one.
		/// </summary>
		public void SetControllable( Controllable controller )
		{
			if( controllable )
			{
				controllable.Leave();
			}
			controllable = controller;
			if( controllable )
			{
				controllable.Enter();
			}
		}

		public virtual void ResetInput( )
		{
		}

		#endregion
	}
}
