using UnityEngine;
namespace ZalvaTor.Gui.Components
{
	/// <summary>
	/// Shows a value as a row of segments: the first Segments children are shown, the rest hidden.
	/// </summary>
	public class SegmentedBar : GuiComponent
	{
		#region Fields

		[SerializeField]
		private int segments;

		#endregion

		#region Properties

		public int Segments
		{
			get { return segments; }
			set
			{
				segments = value;
				UpdateSegments();
			}
		}

		#endregion

		#region Methods

		public override void Refresh( )
		{
			base.Refresh();
			UpdateSegments();
		}

		public void UpdateSegments( )
		{
			for( int i = 0; i < transform.childCount; i++ )
			{
				transform.GetChild( i ).gameObject.SetActive( i < segments );
			}
		}

		#endregion
	}
}
