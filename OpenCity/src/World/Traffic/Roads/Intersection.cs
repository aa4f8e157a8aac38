/*
 * Chooses a random connecting road other than the previous one and draws the intersection as a
 * translucent green square in the editor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OpenCity.World.Traffic.Roads
{
    public class Intersection : MonoBehaviour
    {
        public List<Road> ConnectingRoads;

        public Road GetRoad(Road previousRoad)
        {
            return GetRandomConnectingRoad(previousRoad);
        }

        protected Road GetRandomConnectingRoad(Road previousRoad)
        {
            // The copy leaves ConnectingRoads untouched; Remove drops only the first match, if
            // any.
            List<Road> roadList = new List<Road>(ConnectingRoads);
            roadList.Remove(previousRoad);
            // At a dead end the only way on is back along the previous road.
            if (roadList.Count == 0)
                return previousRoad;

            // Upper bound is exclusive, so with three roads the index is 0, 1 or 2.
            int randomNumber = Random.Range(0, roadList.Count);

            Road road = roadList[randomNumber];

            return road;
        }

        void OnDrawGizmos()
        {
            Color color = Color.green;
            color.a = 0.7f;
            Gizmos.color = color;
            GizmoHelper.DrawBorderedCube(transform.position, new Vector3(15, 0.1f, 15), transform.rotation);
        }
    }
}
