/*
 * Shows progress by scaling the object along x: localScale becomes (progress × maxScale.x,
 * maxScale.y, 1), so progress 0.5 with maxScale (4, 1) gives (2, 1, 1).
 */
using UnityEngine;
namespace ZalvaTor.Gui.Components
{
	[RequireComponent( typeof( SpriteRenderer ) )]
	public class Bar : GuiComponent
	{
		#region Fields

		[SerializeField]
		[Range( 0, 1 )]
		private float progress = 1;
		public Vector2 maxScale;

		#endregion

		#region Properties
		public float Progress
		{
			get { return progress; }
			set
			{
				// Not clamped here; only the inspector slider keeps it within 0 to 1.
				progress = value;
				UpdateSize();
			}
		}
		#endregion

		#region Methods

		[ContextMenu( "Refresh" )]
		public override void Refresh( )
		{
			base.Refresh();
			UpdateSize();
		}

		[ContextMenu( "Update size" )]
		public void UpdateSize( )
		{
			Vector3 scale = Vector3.one;
			scale.x = progress * maxScale.x;
			scale.y = maxScale.y;

			transform.localScale = scale;
		}
		#endregion
	}
}
