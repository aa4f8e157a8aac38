/*
 * Delivery mission in which the player follows one route to a pickup trigger, then a second route
 * to a dropoff trigger, before a countdown ends. Entering the pickup activates the dropoff and
 * swaps the route. Entering the dropoff finishes with a win, and an expired countdown finishes
 * with a loss. One marker object tracks the current waypoint, and the HUD shows the stored best
 * time and the distance to the route's last point. No per-frame work runs until the streamed
 * chunks have loaded.
 */
using System.Text;
using ZalvaTor.Audio;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay;
using ZalvaTor.Gameplay.GameMode;
using ZalvaTor.Gameplay.Mission;
using ZalvaTor.Gui.Hud;
using ZalvaTor.Gui.Menu;
using ZalvaTor.Props;
using ZalvaTor.Tools.Timing;
using ZalvaTor.World;
using OpenCity.Gameplay.Components;
using OpenCity.Gameplay.GameModes.Default;
using OpenCity.Gui.Hud.Parts;
using OpenCity.Gui.Menus;
using OpenCity.Management;
using OpenCity.World.Streaming;
using OpenCity.World.Traffic;
using UnityEngine;

namespace OpenCity.Gameplay.GameModes.Retrieval
{
	public class RetrievalGameMode : ChunkDefaultGameMode
	{
		private const string keyPrefix = "Retrieval";

		public Trigger PickupPrefab;
		public Vector2 PickupPosition;

		public Trigger DropoffPrefab;
		public Vector2 DropoffPosition;

		public RetrievalWaypoint WaypointPrefab;
		public Vector2[] WaypointToTarget;
		public Vector2[] WaypointsToDropoff;

		/// <summary>
		/// Countdown length in seconds, three minutes by default.
		/// </summary>
		public float MaxTime = 3.0f*60;

		private Trigger pickupInstance;
		private Trigger dropoffInstance;

		private RetrievalWaypoint currentWaypoint;
		private RetrievalHudPart retrievalHudPart;

		/// <summary>
		/// Counts up from the moment the chunks load and is stopped in OnFinished.
		/// </summary>
		public Timer ElapsedTimeTimer;

		/// <summary>
		/// Reused every frame for the distance label instead of allocating a new builder.
		/// </summary>
		private readonly StringBuilder distanceFormatSb = new StringBuilder(10);

		/// <summary>
		/// Shows the best time stored for this prefix and difficulty, or N/A when none is saved.
		/// Both trigger positions are 2D level coordinates converted through the streaming level.
		/// The reach distance drops to 20 before the first route is set.
		/// </summary>
		protected override void AwakeGameMode()
		{
			base.AwakeGameMode();

			retrievalHudPart = HudManager.GetHudPart<RetrievalHudPart>();

			string bestTimeText = "Best time: ";
			if (!PlayerPrefs.HasKey(PlayerPrefsKeyBest))
				bestTimeText += "N/A";

			else
			{
				var playerPrefsBest = PlayerPrefs.GetFloat(PlayerPrefsKeyBest);
				var best = new TimeStamp(playerPrefsBest);
				bestTimeText += best;
			}

			retrievalHudPart.TextBestTime.text = bestTimeText;

			var trafficManager = TrafficManager.Instance;
			trafficManager.StartDelay = 0f;

			var streamingManager = ChunkStreamingManager.Instance;
			var worldPickupPosition = streamingManager.Level.GetWorldPosition(PickupPosition);
			pickupInstance = (Trigger)Instantiate(PickupPrefab, worldPickupPosition, Quaternion.identity);
			pickupInstance.OnTriggerEntered += OnPickupCollected;

			var worldDropoffPosition = streamingManager.Level.GetWorldPosition(DropoffPosition);
			dropoffInstance = (Trigger)Instantiate(DropoffPrefab);
			dropoffInstance.transform.position = worldDropoffPosition;
			dropoffInstance.OnTriggerEntered += OnDropoffEntered;
			// The dropoff opens only once the package has been picked up.
			dropoffInstance.gameObject.SetActive(false);

			waypointDistance = 20f;
			SetWaypoints(WaypointToTarget);
		}

		/// <summary>
		/// Opens the dropoff and switches the arrow and marker to the route toward it.
		/// </summary>
		private void OnPickupCollected(Trigger trigger)
		{
			dropoffInstance.gameObject.SetActive(true);
			SetWaypoints(WaypointsToDropoff);

			hudMsg.ShowMessage("Package picked up!");
		}

		private void OnDropoffEntered(Trigger trigger)
		{
			Finish(true);
		}

		protected override void OnChunksLoaded()
		{
			base.OnChunksLoaded();

			// The timers start here rather than in AwakeGameMode, so chunk loading time is not
			// counted.
			MainTimer.StartCountDown(MaxTime, OnTimeReached);

			ElapsedTimeTimer = new Timer();
			ElapsedTimeTimer.StartCountUp(float.MaxValue, null);

			var fontProperties = MessageHudPart.FontProperties.Default;
			fontProperties.FontSize = 30;
			fontProperties.FontStyle = FontStyle.Italic;
			fontProperties.ViewportPosition = new Vector2(0.5f, 0.6f);
			hudMsg.ShowMessage("Pick up the package and bring it back\nas fast as you can!", 0.2f, 5f, 0.4f, fontProperties);
		}

		private void OnTimeReached()
		{
			Finish(false);
		}

		public override string GetResultText(out Color color)
		{
			if (PlayerWon)
			{
				color = Color.green;
				return "Package delivered!";
			}
			color = Color.red;
			return "Mission failed";
		}

		protected override void UpdateGameMode()
		{
			if (!areChunksLoaded)
				return;

			base.UpdateGameMode();

			UpdateDistanceDisplay();
		}

		/// <summary>
		/// Moves a single marker instance to each new waypoint. After OnWaypointsDepleted destroys
		/// it, Unity's null comparison treats the field as null, so the next route instantiates a
		/// fresh marker.
		/// </summary>
		protected override void OnNewWaypoint(Transform waypoint)
		{
			if (waypoint == null)
				return;

			if (currentWaypoint == null)
				currentWaypoint = (RetrievalWaypoint) Instantiate(WaypointPrefab);

			currentWaypoint.transform.position = waypoint.position;
			currentWaypoint.transform.rotation = waypoint.rotation;
		}

		/// <summary>
		/// At the route's last waypoint there is no next one, so the arrow aims at the pickup while
		/// it still exists and otherwise at the dropoff.
		/// </summary>
		protected override void PointToNextWaypoint()
		{
			if (NextWaypoint != null)
				base.PointToNextWaypoint();
			else if (pickupInstance != null)
				hudArrow.Pointer.target = pickupInstance.transform;
			else
				hudArrow.Pointer.target = dropoffInstance.transform;
		}

		protected override void OnWaypointsDepleted()
		{
			if (pickupInstance != null)
				hudArrow.Pointer.target = pickupInstance.transform;
			else
				hudArrow.Pointer.target = dropoffInstance.transform;

			Destroy(currentWaypoint.gameObject);
		}

		/// <summary>
		/// Measures to the last child of the current route and shows whole metres, so 123.7 m reads
		/// "123m".
		/// </summary>
		private void UpdateDistanceDisplay()
		{
			var destination = waypoints.GetChild(waypoints.childCount - 1);
			float distance = Vector3.Distance(PlayerCar.transform.position, destination.position);

			distanceFormatSb.Length = 0;
			distanceFormatSb.Append((int) distance);
			distanceFormatSb.Append('m');
			hudArrow.TextDistance.text = distanceFormatSb.ToString();
		}

		protected override void OnFinished(bool playerWon)
		{
			base.OnFinished(playerWon);

			ElapsedTimeTimer.Enabled = false;
		}

		public override Menu GetResultMenu()
		{
			return MenuManager.Instance.GetMenu<RetrievalResultMenu>();
		}

		protected override string GetKeyPrefix()
		{
			return keyPrefix;
		}
	}
}
