/*
 * Each physics step, rotates the marker about the vertical axis so it faces the main camera, and
 * zeroes pitch and roll so it stays upright.
 */
using UnityEngine;

namespace OpenCity.Gameplay.GameModes.Retrieval
{
	public class RetrievalWaypoint : MonoBehaviour
	{
		private void FixedUpdate()
		{
			var camera = Camera.main;
			var rotation = Quaternion.LookRotation(camera.transform.position - transform.position);
			var target = rotation.eulerAngles.y;
			var currentTargetRotation = Quaternion.Euler(new Vector3(0, target, 0));

			transform.rotation = currentTargetRotation;
		}
	}
}
