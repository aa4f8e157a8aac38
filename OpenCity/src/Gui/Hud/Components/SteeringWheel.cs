/*
 * A touch steering wheel that converts the angle swept by a drag around the wheel's screen-space
 * centre into a steering value from -1 to 1. It rotates the transform by up to maxWheelRotation
 * degrees. PressDown records the centre and the start point, and each drag update measures the
 * signed angle from start to current. When released, the wheel eases back to zero.
 */
using UnityEngine;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Components;
using ZalvaTor.Gui;

namespace OpenCity.Gui.Hud.Components 
{
	public class SteeringWheel : GuiComponent
	{
		public bool returnOnRelease = true;
		[Range(0,10)]
		public float returnSpeed = 6f;
		[Range(0,180)]
		public float maxWheelRotation = 90f;

		private float steeringAngle = 0;
		private Vector3 centerPosition;
		private Vector3 centerToStart;
		private Vector3 centerToCurrent;
		private Vector3 inputPositionStart;
		private float angle;
		private float prevAngle;

		public float SteeringAngle
		{
			get 
			{
				return steeringAngle;
			}
			set 
			{
				steeringAngle = Mathf.Clamp (value, -1, 1);
				UpdateSteeringWheel();
			}
		}

		protected override void UpdateComponent ()
		{
			if (IsDown == false && returnOnRelease)
			{
				SteeringAngle = Mathf.Lerp (SteeringAngle, 0, Time.deltaTime * returnSpeed);
			}
		}

		private void UpdateSteeringWheel()
		{			
			// Negated so positive steering turns the wheel clockwise, e.g. 0.5 with a 90-degree
			// max gives a z rotation of -45.
			transform.localRotation = Quaternion.Euler(0, 0, - steeringAngle * maxWheelRotation);
		}

		public override void PressDown (Vector3 position)
		{
			base.PressDown (position);

			// Bounds are in world space while touch positions are screen points, so the centre is
			// projected through the GUI camera first.
			centerPosition = GuiCamera.WorldToScreenPoint(Bounds.center);
			inputPositionStart = position;
		}

		public override void UpdatePressedDown (Vector3 position)
		{
			UpdateAngle(position);

			float newSign = Mathf.Sign(angle);
			float lastSign = Mathf.Sign(prevAngle);
			
			if(angle > maxWheelRotation || newSign != lastSign)
			{
				// When the wheel is nearly at full lock and the drag passes the limit or flips
				// sign, the start point is re-based to the current direction rotated by the max
				// angle. The recomputed angle is then exactly at the limit, and the wheel does not
				// snap to the opposite lock.
				if(Mathf.Abs(SteeringAngle) > 0.9f)
				{
					Vector3 fromCenterToMaxAngle = Quaternion.Euler(new Vector3(0,0,lastSign * maxWheelRotation)) * centerToCurrent;
					inputPositionStart = centerPosition + fromCenterToMaxAngle;
					
					UpdateAngle(position);
				}
			}
			
			// The setter clamps the result, e.g. 120 degrees with a 90-degree max gives 1.33 and
			// is stored as 1.
			SteeringAngle = angle / maxWheelRotation;
			prevAngle = angle;
		}

		private void UpdateAngle(Vector3 newPosition)
		{
			this.centerToStart = (inputPositionStart - centerPosition).normalized;
			this.centerToCurrent = (newPosition - centerPosition).normalized;
			Vector3 cross = Vector3.Cross(centerToStart, centerToCurrent);
			// Vector3.Angle is unsigned (0 to 180); the cross product's z gives the direction,
			// negated so that a clockwise drag yields a positive angle.
			float sign = - Mathf.Sign(cross.z);
			angle = sign * Vector3.Angle(centerToStart, centerToCurrent);
		}

		#region Debug

		public override void OnDrawGizmos ()
		{
			base.OnDrawGizmos ();

			Gizmos.color = Color.red;
			Gizmos.DrawLine(Bounds.center, Bounds.center + centerToStart * 2);
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(Bounds.center, Bounds.center + centerToCurrent * 2);
		}

		#endregion
	}
}
