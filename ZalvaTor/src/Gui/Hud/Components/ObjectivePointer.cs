/*
 * Turns a HUD arrow toward `target`, as seen from the main player on a plane at the arrow's
 * height. It keeps only the main camera's heading, so the arrow's angle is relative to where the
 * camera faces. With no target it eases back to the identity rotation.
 */
using UnityEngine;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Components;
using ZalvaTor.World;

namespace ZalvaTor.Gui.Hud.Components {
	public class ObjectivePointer : GuiComponent {

		protected override void UpdateComponent() {
			if(target != null) {
				UpdateRotation();
			}
			else {
				SetRotation(Quaternion.identity);
			}
		}
		
		void SetRotation(Quaternion rotation) {
			// Moves a fraction of the remaining angle each frame. For example, 0.02 s × 5 turns
			// the arrow 10% of the way.
			Quaternion q = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * rotationSpeed);
			transform.rotation = q;
		}
		
		void UpdateRotation() {
			GameManager gameManager = GameManager.Instance;
			WorldManager worldManager = WorldManager.Instance;
			
			if(gameManager == null || WorldManager.Instance.MainPlayer == null) {
				return;
			}
			
			Player player = worldManager.MainPlayer;
			Camera camera = gameManager.MainCamera;

			Vector3 guiPosition = camera.ViewportToWorldPoint(screenPosition);

			Vector3 playerPosition = player.GetTransform().position;
			// Flattening to the GUI point's height keeps the direction horizontal when the target
			// sits at that height.
			playerPosition.y = guiPosition.y;

			Vector3 to = target.position - playerPosition;
			Quaternion targetRotation = Quaternion.LookRotation(to);

			Quaternion cameraHeading;
			// Zeroing the pitch leaves the camera's yaw and roll. Applying the inverse of that
			// heading turns the world-space look rotation into one relative to the camera.
			Vector3 euler = camera.transform.localRotation.eulerAngles;
			euler.x = 0f;
			cameraHeading = Quaternion.Euler(euler);

			Quaternion cameraRotation = Quaternion.Inverse(cameraHeading);
			Quaternion rotation = cameraRotation * targetRotation;

			SetRotation(rotation);
		}
		
		public Transform target;
		public float rotationSpeed = 5f;
	}
}
