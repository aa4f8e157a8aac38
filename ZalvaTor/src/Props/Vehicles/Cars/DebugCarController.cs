/*
 * Copies the Vertical and Horizontal input axes into the Car on this object every frame; the car's
 * setters clamp both values.
 */
using UnityEngine;

namespace ZalvaTor.Props.Vehicles.Cars
{
    public class DebugCarController : MonoBehaviour
    {
        private BaseCar.Car car;

        private void Awake()
        {
            car = GetComponent<BaseCar.Car>();
        }

        private void Update()
        {
            car.MotorInput = UnityEngine.Input.GetAxis("Vertical");
            car.SteerInput = UnityEngine.Input.GetAxis("Horizontal");
        }
    }
}
