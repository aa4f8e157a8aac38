/*
 * Base for game modes that wait for world chunks to stream in. AwakeGameMode subscribes to the
 * streaming manager's OnChunksLoaded. The handler unsubscribes, spawns the car, sets
 * areChunksLoaded and enables the HUD; only after that does UpdateGameMode pass through to the
 * base. SetWaypoints turns chunk-level positions into child transforms named by index and hands
 * their parent to the base class.
 */
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Hud;
using OpenCity.World.Streaming;
using UnityEngine;
using OpenCity.World.Streaming.Level;

namespace OpenCity.Gameplay.GameModes.Default
{
    /// <summary>
    /// Game mode that will wait for chunk loading before any processing is done.
    /// </summary>
    public abstract class ChunkDefaultGameMode : OcGameMode
    {
        protected bool areChunksLoaded;

        protected override void AwakeGameMode()
        {
            base.AwakeGameMode();

            var chunkStreaming = ChunkStreamingManager.Instance;
            chunkStreaming.OnChunksLoaded += OnChunksLoaded;
        }

        protected virtual void OnChunksLoaded()
        {
            var chunkStreaming = ChunkStreamingManager.Instance;
            // Unsubscribing keeps a later chunk load from spawning another car.
            chunkStreaming.OnChunksLoaded -= OnChunksLoaded;

            SpawnCar();

            // Set after SpawnCar, so base updates never run before the car is spawned.
            areChunksLoaded = true;

            HudManager.Instance.SetHudEnabled( true );
        }

        protected Transform SetupWaypoints( Vector2[] waypointPositions )
        {
            var chunkStreaming = ChunkStreamingManager.Instance;
            ChunkLevel chunkLevel = chunkStreaming.Level;

            // Init waypoints
            var wps = new GameObject( "Waypoints" );
            var waypointsT = wps.transform;
            waypointsT.transform.parent = transform;

            for( int i = 0; i < waypointPositions.Length; i++ )
            {
                var waypointPosition = waypointPositions[i];
                // Children are named 0, 1, 2 and so on, in array order, which is also their order
                // under the parent.
                var waypoint = new GameObject( i.ToString() );

                var wT = waypoint.transform;
                wT.position = chunkLevel.GetWorldPosition( waypointPosition );
                wT.parent = waypointsT;
            }

            return waypointsT;
        }

        protected void SetWaypoints( Vector2[] waypointPositions )
        {
            var waypointTransform = SetupWaypoints( waypointPositions );

            // Init waypoints
            base.SetWaypoints( waypointTransform );
        }

        protected override void UpdateGameMode()
        {
            if( areChunksLoaded )
                base.UpdateGameMode();
        }
    }
}
