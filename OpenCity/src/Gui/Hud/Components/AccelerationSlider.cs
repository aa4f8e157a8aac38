/*
 * A HUD touch slider that maps a vertical drag to a pointer position from 0 to 1 and turns it into
 * a signed input around a resting point. While pressed, the touch's relative height over the
 * slider's on-screen height sets PointerPosition, and its setter moves the pointer sprite between
 * limits computed in StartComponent. When released, the pointer eases back to rest.
 * DecelerationSlider reverses the sign and eases to 0 instead.
 */
using UnityEngine;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Components;
using ZalvaTor.Gui;

namespace OpenCity.Gui.Hud.Components 
{
	[RequireComponent(typeof(BoxCollider))]
	[RequireComponent(typeof(SpriteRenderer))]
	public class AccelerationSlider : GuiComponent 
	{
		public SlideDirection slideDirection;
		public Sprite pointerSprite;
		public SpriteRenderer pointer;

		/// <summary>
		/// 0 puts the pointer at lowerLimit and 1 at upperLimit; the property setter does not
		/// clamp, only drag input is clamped.
		/// </summary>
		protected float pointerPosition;
		protected Vector2 sizeOnScreen;
		protected Vector3 lowerLimit;
		protected Vector3 upperLimit;
		protected SpriteRenderer spriteRenderer;

		public bool resetOnRelease = true;
		/// <summary>
		/// The pointer position that gives zero input; positions above it give upper input and
		/// positions below give lower input.
		/// </summary>
		[Range(0, 1)]
		public float restingPosition = 0.25f;
		[Range(0, 10)]
		public float resetSpeed = 6f;
		/// <summary>
		/// Normalised inputs smaller than this are reported as 0.
		/// </summary>
		[Range(0, 1)]
		public float deadZone = 0.02f;

		public float PointerPosition
		{
			get 
			{
				return pointerPosition;
			}
			set 
			{
				pointerPosition = value;
				UpdatePointer();
			}
		}

		public float RestingPosition
		{
			get { return restingPosition; }
			set { restingPosition = Mathf.Clamp(value, 0, 1); }
		}

		public enum SlideDirection
		{
			BottomToTop,
			TopToBottom,
		}

		public virtual float Input
		{
			get
			{
				// Example with resting 0.25: pointer 0.625 gives (0.625-0.25)/0.75 = 0.5; pointer
				// 0.125 gives -((0.25-0.125)/0.25) = -0.5.
				return pointerPosition >= restingPosition ? GetUpperInput() : - GetLowerInput();
			}
		}

		protected override void AwakeComponent ()
		{
			if (pointer == null)
				CreatePointer();

			spriteRenderer = GetComponent<SpriteRenderer>();
			spriteRenderer.sortingOrder = 1;

			pointer.sprite = pointerSprite;
			ResetPointer();
		}

		protected override void StartComponent ()
		{
			ConfigureLimits ();
		}

		private void CreatePointer() 
		{
			GameObject targetObject = new GameObject("Pointer", typeof(SpriteRenderer));
			targetObject.transform.parent = transform;
			targetObject.transform.position = this.transform.position;
			targetObject.transform.rotation = Quaternion.identity;
			pointer = targetObject.GetComponent<SpriteRenderer>();
			pointer.sprite = pointerSprite;
			pointer.sortingOrder = 2;
			pointer.gameObject.layer = gameObject.layer;
		}

		private void ConfigureLimits()
		{
			sizeOnScreen = GetSizeOnScreen();

			if (slideDirection == SlideDirection.BottomToTop)
			{
				lowerLimit = GetBottomRight();
				upperLimit = GetTopRight();
			}
			else if (slideDirection == SlideDirection.TopToBottom)
			{
				lowerLimit = GetTopRight();
				upperLimit = GetBottomRight();
			}
		}

		protected virtual void ResetPointer()
		{
			PointerPosition = restingPosition;
		}

		protected override void UpdateComponent ()
		{
			if (IsDown == false && resetOnRelease)
			{
				// Lerping by deltaTime * resetSpeed each frame is an exponential ease: at 60 fps
				// with speed 6 the pointer covers 10% of the remaining gap per frame.
				this.PointerPosition = Mathf.Lerp(PointerPosition, RestingPosition, Time.deltaTime * resetSpeed);
			}
		}

		public override void UpdatePressedDown (Vector3 inputPosition)
		{
			UpdateProgress (inputPosition);
		}

		private void UpdateProgress(Vector3 inputPosition)
		{
			Vector3 relativePosition = GetRelativeInputPosition(inputPosition);

			// Mirrors the height so progress runs from the top, e.g. a touch 50 units up a
			// 200-unit slider becomes 150, i.e. 0.75.
			if (slideDirection == SlideDirection.TopToBottom)
				relativePosition.y = sizeOnScreen.y - relativePosition.y;
				
			// Drags past either end pin the pointer at 0 or 1.
			PointerPosition = Mathf.Clamp (relativePosition.y / sizeOnScreen.y, 0, 1);
		}

		private void UpdatePointer()
		{
			Vector3 newPointerPosition = Vector3.Lerp(lowerLimit, upperLimit, pointerPosition);
			
			// The x coordinate is pinned to the collider's centre so the pointer only travels
			// vertically.
			newPointerPosition.x = Bounds.center.x;
			pointer.transform.position = newPointerPosition;
		}

		protected override void UpdateBoundsAutomatic ()
		{
			Bounds = GetBounds(gameObject);
		}

		#region Input

		protected virtual float GetUpperInput()
		{
			// Scales the span from rest to the top onto 0..1, so the top end always gives 1
			// whatever the resting point.
			float input = (pointerPosition - restingPosition) / (1 - restingPosition);

			if (input < deadZone) 
			{
				return 0;
			}
			else 
			{
				return input;
			}
		}

		protected virtual float GetLowerInput()
		{
			// Scales the span from rest down to 0 onto 0..1, e.g. resting 0.25 and pointer 0 gives
			// 1.
			float input = (restingPosition - pointerPosition) / (restingPosition);

			if (input < deadZone) 
			{
				return 0;
			}
			else 
			{
				return input;
			}
		}
		#endregion
	}

	public class DecelerationSlider : AccelerationSlider
	{
		public override float Input {
			get {
				// Signs are reversed from the base: above rest the input is negative and below
				// rest it is positive.
				return pointerPosition >= restingPosition ? -GetUpperInput() : GetLowerInput();
			}
		}

		public override void Refresh ()
		{
			// Refresh puts the pointer at the lower limit rather than at restingPosition.
			this.PointerPosition = 0;
		}

		protected override void UpdateComponent ()
		{
			if (IsDown == false && resetOnRelease)
			{
				// Eases toward 0 instead of RestingPosition, so a released pointer settles at the
				// lower end.
				this.PointerPosition = Mathf.Lerp(PointerPosition, 0, Time.deltaTime * resetSpeed);
			}
		}

		#region Input

		protected override float GetLowerInput ()
		{
			// Inverts the base value, e.g. resting 0.25: pointer 0 gives base 1, so 0 here;
			// pointer 0.2 gives base 0.2, so 0.8. A base value zeroed by its own dead zone becomes
			// 1.
			float lowerInput = 1 - base.GetLowerInput();
			if (lowerInput < deadZone) {
				return 0;
			}
			return lowerInput;
		}

		#endregion
	}
}
