using System.Collections.Generic;
using UnityEngine;

namespace OpenCity.World.Traffic.Roads
{
    /// <summary>
    /// A road made of lanes; traffic picks the lane that faces its way.
    /// </summary>
    public class Road : MonoBehaviour
    {
        public List<Lane> Lanes = new List<Lane>();

        /// <summary>
        /// Among the lanes heading within maxAngle of from.forward, the one whose first node is
        /// nearest; null when none does.
        /// </summary>
        public Lane GetClosestFacingLane(Transform from, float maxAngle)
        {
            Lane closest = null;
            float closestDistance = float.MaxValue;
            foreach (Lane lane in Lanes)
            {
                Vector3 heading = lane.GetNode(1).position - lane.GetNode(0).position;
                if (Vector3.Angle(from.forward, heading) > maxAngle)
                    continue;

                float distance = Vector3.Distance(from.position, lane.GetNode(0).position);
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
