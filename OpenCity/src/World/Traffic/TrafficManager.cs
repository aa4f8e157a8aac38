using System.Collections.Generic;
using ZalvaTor.Core.Managers;
using ZalvaTor.Props.Vehicles.Cars.BaseCar;
using OpenCity.World.Traffic.Roads;
using UnityEngine;

namespace OpenCity.World.Traffic
{
    /// <summary>
    /// Runs the registered spawn jobs: after StartDelay seconds, and once the player has a car, each
    /// job keeps its count of cars alive, placed on lane nodes away from the player.
    /// </summary>
    public class TrafficManager : Manager<TrafficManager>
    {
        public List<Road> Roads = new List<Road>();
        public float StartDelay = 5f;
        public float MinPlayerDistance = 40f;

        private readonly List<TrafficSpawnJob> jobs = new List<TrafficSpawnJob>();
        private readonly Dictionary<TrafficSpawnJob, List<Car>> carsByJob = new Dictionary<TrafficSpawnJob, List<Car>>();
        private readonly Dictionary<TrafficSpawnJob, float> spawnTimes = new Dictionary<TrafficSpawnJob, float>();
        private float elapsedTime;

        public TrafficSpawnJob RegisterSpawnJob(TrafficSpawnJob job)
        {
            jobs.Add(job);
            carsByJob[job] = new List<Car>();
            spawnTimes[job] = 0f;
            return job;
        }

        protected override void UpdateManager()
        {
            elapsedTime += Time.deltaTime;
            // A player still waiting for a car has nothing for cops to be aimed at yet.
            var player = WorldManager.Instance.MainPlayer;
            if (elapsedTime < StartDelay || (player != null && player.Controllable == null))
                return;

            foreach (var job in jobs)
            {
                var cars = carsByJob[job];
                // Cars destroyed elsewhere read as null and make room for new ones.
                cars.RemoveAll(car => car == null);

                if (cars.Count == job.CarCount)
                    continue;

                // A missing car is replaced once the interval since the last spawn has passed.
                spawnTimes[job] -= Time.deltaTime;
                if (spawnTimes[job] <= 0f)
                {
                    SpawnCar(job);
                    spawnTimes[job] = job.SpawnInterval;
                }
            }
        }

        private void SpawnCar(TrafficSpawnJob job)
        {
            Lane lane;
            var nodeIndex = FindSpawnNode(out lane);
            if (lane == null || job.CarPrefabs.Count == 0)
                return;

            var node = lane.GetNode(nodeIndex);
            var next = nodeIndex < lane.NodeCount - 1 ? lane.GetNode(nodeIndex + 1) : null;
            var rotation = next != null ? Quaternion.LookRotation(next.position - node.position) : node.rotation;

            var prefab = job.CarPrefabs[Random.Range(0, job.CarPrefabs.Count)];
            var car = (Car)Instantiate(prefab, node.position, rotation);
            car.transform.parent = transform;
            carsByJob[job].Add(car);

            job.TriggerCarSpawned(car);
        }

        /// <summary>
        /// A random lane node at least MinPlayerDistance from the player, or a null lane when a few
        /// tries find none.
        /// </summary>
        private int FindSpawnNode(out Lane lane)
        {
            lane = null;
            var player = WorldManager.Instance.MainPlayer;
            for (var i = 0; i < 10 && Roads.Count > 0; i++)
            {
                var road = Roads[Random.Range(0, Roads.Count)];
                if (road.Lanes.Count == 0)
                    continue;

                var candidate = road.Lanes[Random.Range(0, road.Lanes.Count)];
                var nodeIndex = Random.Range(0, candidate.NodeCount);
                var position = candidate.GetNode(nodeIndex).position;
                if (player == null || Vector3.Distance(player.GetTransform().position, position) >= MinPlayerDistance)
                {
                    lane = candidate;
                    return nodeIndex;
                }
            }
            return 0;
        }

        public void DestroyCar(Car car)
        {
            foreach (var cars in carsByJob.Values)
                cars.Remove(car);

            Destroy(car.gameObject);
        }

        /// <summary>
        /// The closest facing lane over all roads, or null when none faces within maxAngle.
        /// </summary>
        public Lane GetClosestFacingLane(Transform from, float maxAngle)
        {
            Lane closest = null;
            var closestDistance = float.MaxValue;
            foreach (var road in Roads)
            {
                var lane = road.GetClosestFacingLane(from, maxAngle);
                if (lane == null)
                    continue;

                var distance = Vector3.Distance(from.position, lane.GetNode(0).position);
                if (distance < closestDistance)
                {
                    closest = lane;
                    closestDistance = distance;
                }
            }
            return closest;
        }
    }
}
