using ZalvaTor.Props.Vehicles.Cars.BaseCar.Components;
using UnityEngine;

namespace ZalvaTor.Props.Vehicles.Cars.AdvancedCar.Components
{
	/// <summary>
	/// Visual parts of an advanced car: where the hood camera sits and the body colliders that a
	/// showroom car turns off.
	/// </summary>
	public class AdvancedCarVisuals : CarVisuals
	{
		public Transform HoodCameraTransform;
		public Collider[] Colliders;
	}
}
