/*
 * Game mode where the player drives to a finish zone as fast as possible while police spawn.
 * AwakeGameMode shows the saved best time, registers the police spawn job so each spawned car goes
 * to ConfigureCopCar, builds waypoints from chunk coordinates and places the FinishZone. Once
 * chunks load, a count-up timer starts and an intro message appears. Each update then shows the
 * distance to the goal. FinishZone sets endReached, and the next update finishes the run as a win.
 */
using ZalvaTor.Gameplay.GameMode;
using ZalvaTor.Gui.Hud;
using ZalvaTor.Tools.Timing;
using OpenCity.Gameplay.GameModes.Default;
using OpenCity.Gui.Hud.Parts;
using OpenCity.World.Streaming.Level;
using OpenCity.World.Traffic;
using UnityEngine;
using System.Text;
using ZalvaTor.Core.Managers;
using OpenCity.World.Streaming;

namespace OpenCity.Gameplay.GameModes.BankRobber
{
    public class BankRobberGameMode : ChunkDefaultGameMode
    {
        private const string keyPrefix = "BankRobber";

        public TrafficSpawnJob PoliceSpawnJob;

        public Vector2[] WaypointPositions;

        public FinishZone FinishZone;
        public Vector2 FinishZonePosition;
        private bool endReached;

        ///
        /// Hud
        ///
        private BankRobberHudPart bankRobberHud;

        private StringBuilder distanceFormatSb = new StringBuilder( 10 );

        protected override void AwakeGameMode()
        {
            base.AwakeGameMode();

            bankRobberHud = HudManager.GetHudPart<BankRobberHudPart>();

            string bestTimeText = "Best time: ";

            // Without a stored best time the HUD shows N/A; otherwise the stored seconds are
            // formatted as a TimeStamp.
            if( !PlayerPrefs.HasKey( PlayerPrefsKeyBest ) )
            {
                bestTimeText += "N/A";
            }
            else
            {
                float bestTimeSeconds = PlayerPrefs.GetFloat( PlayerPrefsKeyBest );
                TimeStamp bestTime = new TimeStamp( bestTimeSeconds );
                bestTimeText += bestTime.ToString();
            }

            bankRobberHud.TextBestTime.text = bestTimeText;

            TrafficManager trafficManager = TrafficManager.Instance;
            TrafficSpawnJob job = trafficManager.RegisterSpawnJob( PoliceSpawnJob );
            // Each police car this job spawns is passed to ConfigureCopCar.
            job.OnCarSpawned += ConfigureCopCar;

            var chunkStreaming = ChunkStreamingManager.Instance;

            // Init waypoints
            SetWaypoints( WaypointPositions );

            // Init finish zone
            FinishZone.transform.parent = waypoints;
            // FinishZonePosition is in chunk-level coordinates, converted to world space the same
            // way as the waypoints.
            FinishZone.transform.position = chunkStreaming.Level.GetWorldPosition( FinishZonePosition );
        }

        protected override void OnChunksLoaded()
        {
            base.OnChunksLoaded();

            // Enable main timer (loop time)
            MainTimer.StartCountUp( float.MaxValue, null );

            //
            // Init message
            //

            var fontProperties = MessageHudPart.FontProperties.Default;
            fontProperties.FontSize = 30;
            fontProperties.FontStyle = FontStyle.Italic;
            fontProperties.ViewportPosition = new Vector2( 0.5f, 0.6f );

            hudMsg.ShowMessage( "Reach the safe zone as quickly as you can!", .2f, 4f, .2f, fontProperties );
        }

        protected override void UpdateGameMode()
        {
            // Nothing runs before chunks load, because the player car is only spawned in
            // OnChunksLoaded.
            if( !areChunksLoaded )
                return;

            base.UpdateGameMode();

            // endReached is set only by OnFinishReached, when the player enters the FinishZone.
            if( endReached )
            {
                Finish( true, true );
            }

            // Arrow proximity text
            // DISTANCE
            Transform destination = waypoints.GetChild( waypoints.childCount - 1 );
            float distance = Vector3.Distance( PlayerCar.transform.position, destination.position );

            // Reuses one StringBuilder each frame; e.g. 123.7 metres is truncated to "123m".
            distanceFormatSb.Length = 0;
            distanceFormatSb.Append( (int)distance );
            distanceFormatSb.Append( 'm' );
            hudArrow.TextDistance.text = distanceFormatSb.ToString();
        }

        public override string GetResultText( out Color color )
        {
            if( PlayerWon )
            {
                color = Color.green;
                return "You got away!";
            }
            else
            {
                color = Color.red;
                return "You were arrested!";
            }
        }

        protected override void OnNewWaypoint( Transform waypoint )
        {
            // The HUD arrow follows CurrentWaypoint each time a new waypoint becomes active.
            hudArrow.Pointer.target = CurrentWaypoint;
        }

        public void OnFinishReached()
        {
            endReached = true;
        }

        public override ZalvaTor.Gui.Menu.Menu GetResultMenu()
        {
            return ZalvaTor.Gui.Menu.MenuManager.Instance.GetMenu<BankRobberResultMenu>();
        }

        protected override string GetKeyPrefix()
        {
            return keyPrefix;
        }
    }
}
