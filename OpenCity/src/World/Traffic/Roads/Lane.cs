using UnityEngine;

namespace OpenCity.World.Traffic.Roads
{
    /// <summary>
    /// One direction of a road: its child transforms are its nodes in driving order, and its last
    /// node leads into ConnectedIntersection.
    /// </summary>
    public class Lane : MonoBehaviour
    {
        public Road Road;
        public Intersection ConnectedIntersection;

        public int NodeCount
        {
            get { return transform.childCount; }
        }

        public Transform GetNode(int index)
        {
            return transform.GetChild(index);
        }

        public Transform GetExitNode()
        {
            return GetNode(NodeCount - 1);
        }
    }
}
