/*
 * Base for car behaviours: SetCar stores the owning car and then runs the OnCarSet hook.
 */
using UnityEngine;

namespace ZalvaTor.Props.Vehicles.Cars.BaseCar.Components
{
    public abstract class CarComponent : MonoBehaviour
    {
        protected Car Car { get; private set; }

        public void SetCar(Car car)
        {
            Car = car;
            OnCarSet();
        }

        protected virtual void OnCarSet()
        {
        }
    }
}
