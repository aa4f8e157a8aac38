/*
 * Turns screen touches into presses on GUI components. Each frame `UpdateSelection` casts a ray
 * from the GUI camera through every touch and records the hit component in `touches`.
 * `ProcessTouchInput` then starts presses on those components and remembers them in
 * `downComponents` by finger id. It keeps sending positions to each pressed component and releases
 * it when the finger lifts. `OnSceneChanged` sets up the camera again and clears all press state,
 * so it must run before input is processed in a new scene.
 */
using System.Collections.Generic;
using UnityEngine;
using ZalvaTor.Core;
using ZalvaTor.Core.Managers;

namespace ZalvaTor.Gui {
	
	public class GuiManager : Manager<GuiManager> {
		
		public Camera GuiCamera { get; protected set; }
		
		/// <summary>
		/// Configures the GUI camera as an orthographic camera that only clears depth, so it draws
		/// over what is already rendered, with a far clip of 20 units. It also moves the GUI
		/// transform to (1000, 1000, 1000) and drops any press that began in the previous scene.
		/// </summary>
		public override void OnSceneChanged() {
			GuiCamera = VerifyTransformComponent<Camera>(CoreTransforms.Gui);
			GuiCamera.isOrthoGraphic = true;
			GuiCamera.farClipPlane = 20f;
			GuiCamera.clearFlags = CameraClearFlags.Depth;
			Transform t = AwesomeCore.GetTransform(CoreTransforms.Gui);
			t.transform.position = new Vector3(1000, 1000, 1000);
			downComponents.Clear();
			touches.Clear();
			clickedComponent = null;
			prevClickedComponent = null;
		}

		/// <summary>
		/// Shared by `GetComponentByRay` and `TouchHasCollision`. It always holds the latest
		/// raycast result, and `OnDrawGizmos` reads it.
		/// </summary>
		private RaycastHit rayCastHit;
		
		Components.GuiComponent prevClickedComponent;
		Components.GuiComponent clickedComponent;
		
		/// <summary>
		/// Rebuilt every frame: one entry per current touch, with a null value when the ray hit
		/// nothing that is a GUI component.
		/// </summary>
		Dictionary<Touch, Components.GuiComponent> touches = new Dictionary<Touch, Components.GuiComponent>();
		/// <summary>
		/// Maps a finger id to the component it is pressing. This keeps a press tied to its
		/// component across frames, even after the finger slides off it.
		/// </summary>
		Dictionary<int, Components.GuiComponent> downComponents = new Dictionary<int, Components.GuiComponent>();
		
		protected override void UpdateManager() {
			UpdateSelection();
			ProcessTouchInput();
		}

		void ProcessMouseInput() {
			if(UnityEngine.Input.GetMouseButton(0) && clickedComponent != null && !clickedComponent.IsDown) {
				clickedComponent.PressDown(UnityEngine.Input.mousePosition);
			}
			if(clickedComponent != null && clickedComponent.IsDown) {
				clickedComponent.UpdatePressedDown(UnityEngine.Input.mousePosition);
			}
			if(UnityEngine.Input.GetMouseButtonUp(0) && prevClickedComponent != null) {
				prevClickedComponent.PressUp(UnityEngine.Input.mousePosition);
				clickedComponent = null;
				prevClickedComponent = null;
			}
			if(clickedComponent != null) {
				prevClickedComponent = clickedComponent;
			}
		}
		
		void ProcessTouchInput() {
			foreach(KeyValuePair<Touch, Components.GuiComponent> pair in touches) {
				Touch t = pair.Key;
				Components.GuiComponent c = pair.Value;
				// A press starts only on the touch's first frame, over a component, and only when
				// that finger is not already pressing something. A finger that lands on empty
				// space never presses anything.
				if(t.phase == TouchPhase.Began && c != null && !downComponents.ContainsKey(t.fingerId)) {
					c.PressDown(t.position);
					downComponents[t.fingerId] = c;
				}
				// The component also gets the position on the frame the press begins and on the
				// frame it ends, before `PressUp`.
				if(downComponents.ContainsKey(t.fingerId)) {
					Components.GuiComponent c2 = downComponents[t.fingerId];
					c2.UpdatePressedDown(t.position);
				}
				// The press ends, or is cancelled, at the component the finger started on,
				// wherever the finger is now.
				if(t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
					if(downComponents.ContainsKey(t.fingerId)) {
						downComponents[t.fingerId].PressUp(t.position);
						downComponents.Remove(t.fingerId);
					}
				}
			}
		}
		
		void UpdateSelection() {

			if(GuiCamera == null) {
				return;
			}
			
			// Clearing first means a touch that ended last frame leaves no stale entry behind.
			touches.Clear();

			if(UnityEngine.Input.touchCount > 0) {
				for(int i = 0; i < UnityEngine.Input.touchCount; i++) {
					Touch t = UnityEngine.Input.GetTouch(i);
					Ray r = GuiCamera.ScreenPointToRay(t.position);
					Components.GuiComponent c = GetComponentByRay(r);
					touches[t] = c;
				}
			}
			
		}

		/// <summary>
		/// Only the collider's own transform is checked for a `GuiComponent`. A miss, or a hit on a
		/// collider without one, returns null.
		/// </summary>
		public Components.GuiComponent GetComponentByRay(Ray ray) {
			if(Physics.Raycast(ray, out rayCastHit)) {
				Transform t = rayCastHit.collider.transform;
				Components.GuiComponent c = t.GetComponent<Components.GuiComponent>();
				return c;
			}
			return null;
		}
		
		public bool TouchHasCollision(Touch touch) {
			Ray ray = GuiCamera.ScreenPointToRay(touch.position);
			return Physics.Raycast(ray, out rayCastHit);
		}

		public bool IsFingerIdInUse(int fingerId) {
			return downComponents.ContainsKey(fingerId);
		}

		/// <summary>
		/// Forgets pressed components without calling `PressUp` on them. Setting `enabled` to false
		/// stops Unity from calling this behaviour's update methods.
		/// </summary>
		public void Disable() {
			clickedComponent = null;
			prevClickedComponent = null;
			downComponents.Clear();
			enabled = false;
		}
		
		public void Enable() {
			enabled = true;
		}
		
		protected virtual void OnDrawGizmos() {
			// A hit point of exactly zero is treated as "no hit yet", so nothing is drawn.
			if(!Application.isPlaying || GuiCamera == null || rayCastHit.point == Vector3.zero) {
				return;
			}
			Gizmos.color = Color.red;
			Gizmos.DrawLine(GuiCamera.transform.position, rayCastHit.point);
		}
		
	}
	
}
