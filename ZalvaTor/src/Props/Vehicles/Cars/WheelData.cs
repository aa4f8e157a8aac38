/*
 * Per-wheel state shared by the car and its components; Rotation is in degrees, with x for spin
 * and y for steering, and Collider may be null.
 */
using UnityEngine;

namespace ZalvaTor.Props.Vehicles.Cars
{
    public class WheelData
    {
        public Vector3 Rotation;
        public WheelCollider Collider;
        public float SuspensionDistance;
        public Transform ModelAnchor;
        public Vector3 ModelAnchorStartingPos;

        public Vector3 DebugGroundHit;
    }
}
