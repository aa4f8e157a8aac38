using System;
using System.Collections.Generic;
using ZalvaTor.Props.Vehicles.Cars.BaseCar;

namespace OpenCity.World.Traffic
{
    /// <summary>
    /// Inspector data for one kind of traffic: which cars, how many alive at once and how often a
    /// missing one is replaced.
    /// </summary>
    [Serializable]
    public class TrafficSpawnJob
    {
        public delegate void CarSpawnedHandler(Car car);

        public event CarSpawnedHandler OnCarSpawned;

        public List<Car> CarPrefabs = new List<Car>();
        public int CarCount = 5;
        public float SpawnInterval = 1f;

        public void TriggerCarSpawned(Car car)
        {
            if (OnCarSpawned != null)
                OnCarSpawned(car);
        }
    }
}
