using UnityEngine;
namespace ZalvaTor.Gui.Components
{
	/// <summary>
	/// Base of every touch control. GuiManager presses it when a touch begins over it, updates it
	/// while the touch is held and releases it when the touch ends; a release over it is a click.
	/// </summary>
	public class GuiComponent : MonoBehaviour
	{
		#region Events

		public delegate void GuiComponentEventHandler( GuiComponent sender );

		public event GuiComponentEventHandler OnPressedDown;
		public event GuiComponentEventHandler OnPressedUp;
		public event GuiComponentEventHandler OnClicked;
		public event GuiComponentEventHandler onDestroy;

		#endregion

		#region Properties

		public bool IsDown { get; protected set; }

		/// <summary>
		/// World bounds of the component, refreshed every frame by UpdateBoundsAutomatic.
		/// </summary>
		public Bounds Bounds { get; protected set; }

		public Camera GuiCamera
		{
			get { return GuiManager.Instance.GuiCamera; }
		}

		/// <summary>
		/// The component's viewport point through the GUI camera.
		/// </summary>
		public Vector3 screenPosition
		{
			get { return GuiCamera.WorldToViewportPoint( transform.position ); }
		}

		#endregion

		#region Methods

		private void Awake( )
		{
			UpdateBoundsAutomatic();
			AwakeComponent();
		}

		private void Start( )
		{
			StartComponent();
		}

		private void Update( )
		{
			UpdateBoundsAutomatic();
			UpdateComponent();
		}

		protected virtual void OnEnable( )
		{
			Refresh();
		}

		private void OnDestroy( )
		{
			if( onDestroy != null )
				onDestroy( this );
		}

		protected virtual void AwakeComponent( )
		{
		}

		protected virtual void StartComponent( )
		{
		}

		protected virtual void UpdateComponent( )
		{
		}

		public virtual void Refresh( )
		{
			UpdateBoundsAutomatic();
		}

		/// <summary>
		/// The collider's bounds where there is one, else the renderer's.
		/// </summary>
		protected virtual void UpdateBoundsAutomatic( )
		{
			Bounds = collider != null ? collider.bounds : GetBounds( gameObject );
		}

		public virtual void PressDown( Vector3 inputPosition )
		{
			IsDown = true;
			if( OnPressedDown != null )
				OnPressedDown( this );
		}

		public virtual void UpdatePressedDown( Vector3 inputPosition )
		{
		}

		/// <summary>
		/// Releases the component; when the touch ends over it, the release is a click.
		/// </summary>
		public virtual void PressUp( Vector3 inputPosition )
		{
			IsDown = false;
			if( OnPressedUp != null )
				OnPressedUp( this );

			Ray ray = GuiCamera.ScreenPointToRay( inputPosition );
			if( GuiManager.Instance.GetComponentByRay( ray ) == this )
				Click();
		}

		public virtual void Click( )
		{
			if( OnClicked != null )
				OnClicked( this );
		}

		public virtual void OnDrawGizmos( )
		{
			Gizmos.color = Color.green;
			GizmoHelper.DrawBorderedCube( Bounds.center, Bounds.size, Quaternion.identity );
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Bounds of the object's sprite, or an empty box at its position when it has none.
		/// </summary>
		public static Bounds GetBounds( GameObject target )
		{
			SpriteRenderer spriteRenderer = target.GetComponent<SpriteRenderer>();
			return spriteRenderer != null ? spriteRenderer.bounds : new Bounds( target.transform.position, Vector3.zero );
		}

		/// <summary>
		/// Size of the bounds on screen in pixels.
		/// </summary>
		public Vector2 GetSizeOnScreen( )
		{
			Vector3 min = GuiCamera.WorldToScreenPoint( Bounds.min );
			Vector3 max = GuiCamera.WorldToScreenPoint( Bounds.max );
			return new Vector2( Mathf.Abs( max.x - min.x ), Mathf.Abs( max.y - min.y ) );
		}

		public Vector3 GetBottomRight( )
		{
			return new Vector3( Bounds.max.x, Bounds.min.y, Bounds.center.z );
		}

		public Vector3 GetTopRight( )
		{
			return new Vector3( Bounds.max.x, Bounds.max.y, Bounds.center.z );
		}

		/// <summary>
		/// Screen position relative to the lower left corner of the bounds on screen.
		/// </summary>
		public Vector3 GetRelativeInputPosition( Vector3 inputPosition )
		{
			return inputPosition - GuiCamera.WorldToScreenPoint( Bounds.min );
		}

		#endregion
	}
}
