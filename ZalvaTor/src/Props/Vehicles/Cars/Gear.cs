/*
 * Serializable gear settings: one acceleration value and a speed band.
 */
using System;

namespace ZalvaTor.Props.Vehicles.Cars
{
    [Serializable]
	public class Gear
	{
        public float Acceleration;

        public float MinSpeed;
        public float MaxSpeed;
	}
}
