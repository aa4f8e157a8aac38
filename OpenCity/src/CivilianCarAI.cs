/*
 * Drives a car node by node along a Lane, then picks a following lane. Start either finds the
 * nearest facing lane or resumes at the preset LaneNodeIndex. Each physics step, once the car is
 * within NodeCompletionDistance of Target, Target moves to the next node. After the last node,
 * SelectNewLane looks on the road beyond the lane's intersection, or, without an intersection,
 * asks the TrafficManager. When no lane is found the component disables itself and stops updating
 * inputs.
 */
using OpenCity.World.Traffic.Roads;
using UnityEngine;

/// <summary>
/// Drives to the end of a lane and continues then onto the next road.
/// </summary>
public class CivilianCarAI : CarAI
{
    public Lane Lane;

    public int LaneNodeIndex { get; set; }

    public float SpeedKmh = 25f;
    public float NodeCompletionDistance = 4f;
    public float MaxRoadFacingAngle = 100;

    protected void Start()
    {
        if( Lane == null )
        {
            SelectNewLane();
        }
        else
        {
            SetNodeIndex( LaneNodeIndex );
        }
    }

    protected bool IsNodeReached( Transform node )
    {
        return Vector3.Distance( transform.position, node.transform.position ) < NodeCompletionDistance;
    }

    protected override void UpdateAI()
    {
        if( Target != null && IsNodeReached( Target ) )
            OnNodeReached();

        DriveToTarget( SpeedKmh );
    }

    private void OnNodeReached()
    {
        // The last index is NodeCount - 1; reaching it switches lanes instead of advancing.
        if( LaneNodeIndex == Lane.NodeCount - 1 )
        {
            SelectNewLane();
        }
        else
        {
            SetNodeIndex( LaneNodeIndex + 1 );
        }
    }

    private void SelectNewLane()
    {
        // Without a current lane the search starts from the car's own position and facing.
        Transform exitNode = Lane != null ? Lane.GetExitNode() : transform;

        if( Lane != null && Lane.ConnectedIntersection != null )
        {
            Road road = Lane.ConnectedIntersection.GetRoad( Lane.Road );
            Lane = road.GetClosestFacingLane( exitNode, MaxRoadFacingAngle );
        }
        else
        {
            var trafficManager = OpenCity.World.Traffic.TrafficManager.Instance;
            Lane = trafficManager.GetClosestFacingLane( exitNode, MaxRoadFacingAngle );
        }

        // Either lookup can return null, which ends the drive.
        if( Lane == null )
        {
            OnFinished();
        }
        else
        {
            SetNodeIndex( 0 );
        }
    }

    private void OnFinished()
    {
        enabled = false;
    }

    private void SetNodeIndex( int nodeIndex )
    {
        if( Lane == null )
            return;

        LaneNodeIndex = nodeIndex;
        // Target is what CarAI steers toward, so changing the index redirects the car on the next
        // step.
        Target = Lane.GetNode( LaneNodeIndex );
    }
}
