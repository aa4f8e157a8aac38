/*
 * Abstract health and collision-event base for cars. Subclasses implement OnCollisionEnter and
 * report through the Trigger methods. IsCarBroken holds while Health is 0 or less, and Health
 * reads 0 until ResetHealth or a subclass assigns it.
 */
using UnityEngine;

namespace ZalvaTor.Props.Vehicles.Cars.BaseCar.Components
{
    public abstract class CarDamage : CarComponent
    {
        public float MaxHealth = 100;

        public float Health { get; set; }        

        public bool IsCarBroken
        {
            get { return Health <= 0; }
        }

        public event CarDamagedEventHandler OnCarDamaged;
        public event CarContactEventHandler OnCarContact;

        protected void TriggerCarDamaged(float damage, Vector3 impactPosition)
        {
            // The event is raised only when there are subscribers; with none, the call does
            // nothing.
            if (OnCarDamaged != null)
            {
                OnCarDamaged(damage, impactPosition);
            }
        }

        protected void TriggerCarContact(ContactPoint contact, Vector3 force)
        {
            if (OnCarContact != null)
            {
                OnCarContact(contact, force);
            }
        }

        public void ResetHealth()
        {
            Health = MaxHealth;
        }

        protected abstract void OnCollisionEnter(Collision collision);

        public delegate void CarDamagedEventHandler(float damage, Vector3 impactPosition);
        public delegate void CarContactEventHandler(ContactPoint contact, Vector3 force);
    }
}
