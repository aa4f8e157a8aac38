using ZalvaTor.Props.Vehicles.Cars.BaseCar.Components;
using UnityEngine;

namespace ZalvaTor.Props.Vehicles.Cars.AdvancedCar.Components
{
	/// <summary>
	/// Takes health on every impact in proportion to the impact speed; health is full once the car
	/// sets itself.
	/// </summary>
	public class AdvancedCarDamage : CarDamage
	{
		/// <summary>
		/// Health lost per m/s of impact speed, e.g. 0.5 makes a 20 m/s crash cost 10.
		/// </summary>
		public float DamagePerImpactSpeed = 0.5f;

		protected override void OnCarSet()
		{
			ResetHealth();
		}

		protected override void OnCollisionEnter(Collision collision)
		{
			if (collision.contacts.Length == 0)
				return;

			ContactPoint contact = collision.contacts[0];
			float damage = collision.relativeVelocity.magnitude * DamagePerImpactSpeed;

			Health -= damage;

			TriggerCarDamaged(damage, contact.point);
			TriggerCarContact(contact, collision.relativeVelocity);
		}
	}
}
