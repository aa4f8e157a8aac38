/*
 * Counterpart of CarComponent typed to SimpleCar: SetCar stores the car, then calls OnCarSet.
 */
using UnityEngine;

namespace ZalvaTor.Props.Vehicles.Cars.SimpleCar.Components
{
    public abstract class SimpleCarComponent : MonoBehaviour
    {
        protected SimpleCar Car { get; private set; }

        public void SetCar(SimpleCar car)
        {
            Car = car;
            OnCarSet();
        }

        protected virtual void OnCarSet() { }
    }
}
