/*
 * Shared base for the city game modes. Each frame it checks for a cop arrest and car damage,
 * steers the HUD arrow along a waypoint route, and breaks props that the player car hits.
 * AwakeGameMode hides the HUD, fetches the HUD parts, registers the traffic jobs and spawns the
 * player. PlayerCar is set by SpawnCar and must be assigned before UpdateGameMode runs, because
 * every per-frame step dereferences it. Prop removal happens in two stages: the car's contact
 * event marks props, and UpdateCleanupProps destroys them a second later. Subclasses supply the
 * result text, the result menu and the PlayerPrefs key prefix, and they react to route progress
 * through OnNewWaypoint and OnWaypointsDepleted.
 */
using System.Collections.Generic;
using ZalvaTor.Audio;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay;
using ZalvaTor.Gameplay.GameMode;
using ZalvaTor.Gameplay.Mission;
using ZalvaTor.Gui.Hud;
using ZalvaTor.Gui.Menu;
using ZalvaTor.Props.Vehicles.Cars.BaseCar;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar;
using ZalvaTor.World;
using OpenCity.Gui.Hud.Parts;
using OpenCity.Gui.Menus;
using OpenCity.Management.CarManagement;
using OpenCity.World;
using OpenCity.World.Traffic;
using UnityEngine;

namespace OpenCity.Gameplay.GameModes
{
	public abstract class OcGameMode : GameMode
	{
		/// <summary>
		/// Seconds that a touched prop lingers before UpdateCleanupProps destroys it.
		/// </summary>
		private const float PropDisposalTime = 1f;
		/// <summary>
		/// Timer value in seconds at or below which UpdateGameMode caches the interstitial ad.
		/// </summary>
		private const float endAdCacheTime = 10f;

		/// <summary>
		/// Props marked for destruction. It is a set, so repeated contacts with the same prop
		/// during the delay add it only once.
		/// </summary>
		private readonly HashSet<GameObject> disposingProps = new HashSet<GameObject>();
		/// <summary>
		/// Seconds each marked prop has waited. Entries are always added and removed together with
		/// disposingProps.
		/// </summary>
		private readonly Dictionary<GameObject, float> propDisposalTimes = new Dictionary<GameObject, float>();
		protected AdvancedCar PlayerCar;
		private float targetDamageBarProgress;
		public TrafficSpawnJob[] TrafficSpawnJobs;
		private int propLayer;
		protected DamageAndTimeHud hudDmgTime;
		protected MessageHudPart hudMsg;
		protected ArrowHudPart hudArrow;
		protected CarHudPart hudCar;
		/// <summary>
		/// Seconds the nearly stopped player car has spent in ongoing cop contact. It is cleared
		/// once contact has lapsed for half a second.
		/// </summary>
		private float currentCopToPlayerContactTime;
		/// <summary>
		/// Seconds since OnCopToPlayerContact last fired. Each contact sets it back to zero.
		/// </summary>
		private float timeSinceLastCopToPlayerContact;
		/// <summary>
		/// Seconds of cop contact while nearly stationary that it takes to arrest the player.
		/// </summary>
		public float PlayerArrestTime = 5f;
		protected bool isPlayerArrested;
		private bool endAdCached;
		/// <summary>
		/// Root transform whose children, in order, form the current route. It is null until
		/// SetWaypoints is called.
		/// </summary>
		protected Transform waypoints;
		protected int currentWaypointIndex;

		protected float waypointDistance = 30f;

		/// <summary>
		/// Kept larger than waypointDistance so that the arrow switches to the next waypoint before
		/// the current one counts as reached.
		/// </summary>
		protected float waypointPointNextDistance = 70f;

		public abstract string GetResultText(out Color color);

		public abstract Menu GetResultMenu();

		protected abstract string GetKeyPrefix();

		/// <summary>
		/// Example: prefix "Retrieval" at medium difficulty gives the key
		/// "RetrievalMediumDifficultyBest".
		/// </summary>
		public string PlayerPrefsKeyBest
		{
			get { return GetKeyPrefix() + GetDifficultyKey() + "Best"; }
		}

		public string PlayerPrefsKeyLast
		{
			get { return GetKeyPrefix() + GetDifficultyKey() + "Last"; }
		}
		protected Transform CurrentWaypoint
		{
			get { return GetWaypoint(currentWaypointIndex); }
		}

		protected Transform NextWaypoint
		{
			get { return GetWaypoint(currentWaypointIndex + 1); }
		}

		/// <summary>
		/// True only while the index sits on the last child. Once that waypoint is passed, the
		/// index equals childCount and this becomes false.
		/// </summary>
		public bool HasReachedLastWaypoint
		{
			get { return currentWaypointIndex == waypoints.childCount - 1; }
		}

		/// <summary>
		/// Caches the Props layer index so that CleanupProp can compare plain integers for each
		/// contact. TrafficSpawnJobs must be assigned, because the loop iterates it without a null
		/// check.
		/// </summary>
		protected override void AwakeGameMode()
		{
			base.AwakeGameMode();

			propLayer = LayerMask.NameToLayer("Props");

			var hudManager = HudManager.Instance;
			hudManager.SetHudEnabled(false);

			hudDmgTime = HudManager.GetHudPart<DamageAndTimeHud>();
			hudMsg = HudManager.GetHudPart<MessageHudPart>();
			hudArrow = HudManager.GetHudPart<ArrowHudPart>();
			hudCar = HudManager.GetHudPart<CarHudPart>();

			var trafficManager = TrafficManager.Instance;
			foreach (var trafficSpawnJob in TrafficSpawnJobs)
			{
				trafficManager.RegisterSpawnJob(trafficSpawnJob);
			}

			SpawnPlayer();
		}

		/// <summary>
		/// Adds the player to the world, moves it to the first spawn point and gives that point to
		/// CarManager for the car spawn. With no spawn points it logs a warning and returns null.
		/// </summary>
		protected virtual OcPlayer SpawnPlayer()
		{
			var worldManager = WorldManager.Instance;
			var player = worldManager.AddPlayer<OcPlayer>();

			if (SpawnPoints.Length == 0)
			{
				Debug.LogWarning("No spawnpoint available for GameMode " + name + ". Can't spawn player.");
				return null;
			}
			var spawnPoint = SpawnPoints[0];
			player.transform.position = spawnPoint.position;
			player.transform.rotation = spawnPoint.rotation;

			var carManager = CarManager.Instance;
			carManager.CarSpawnPoint = spawnPoint;

			return player;
		}

		/// <summary>
		/// Makes the spawned car the main player's controllable, the camera FOV target and the
		/// source of prop contacts. It also assigns PlayerCar, which the per-frame updates rely on.
		/// </summary>
		protected virtual AdvancedCar SpawnCar()
		{
			var playerCar = CarManager.Instance.SpawnPlayerCar();
			PlayerCar = playerCar;

			var worldManager = WorldManager.Instance;
			worldManager.MainPlayer.Controllable = playerCar;

			var camera = Camera.main;
			var fovTuner = camera.GetComponent<FovTuner>();
			fovTuner.target = playerCar.transform;

			playerCar.OnContact += CleanupProp;

			return playerCar;
		}

		/// <summary>
		/// For each contact, an object on the Props layer that is not yet marked gets a zero timer
		/// and a hit sound pitched randomly between 0.8 and 1.1. Every other object is skipped.
		/// </summary>
		private void CleanupProp(Collision collision)
		{
			if (collision.contacts.Length == 0)
				return;

			for (byte i = 0; i < collision.contacts.Length; i++)
			{
				var contact = collision.contacts[i];
				var contactObject = contact.otherCollider.gameObject;
				if (disposingProps.Contains(contactObject))
					continue;

				if (contactObject.layer != propLayer)
					continue;

				disposingProps.Add(contactObject);
				propDisposalTimes[contactObject] = 0;

				var effectManager = EffectManager.Instance;

				var audioManager = AudioManager.Instance;
				var propHitSource = audioManager.PlayAudioOnChannel(effectManager.PropHitSound, false);
				propHitSource.pitch = Random.Range(0.8f, 1.1f);
			}
		}

		/// <summary>
		/// Assigns the label text only when the formatted time string has changed.
		/// </summary>
		protected void UpdateMainTimerDisplay()
		{
			if (hudDmgTime == null)
				return;

			var time = MainTimer.TimeStamp;
			var timeString = time.ToString();

			var timerText = hudDmgTime.TextCurrentTime;
			if (!timerText.text.Equals(timeString))
				timerText.text = timeString;
		}

		protected override void OnFinished(bool playerWon)
		{
			base.OnFinished(playerWon);
			Management.AdManager.Instance.RegisterGameOver();
			MenuManager.Instance.ActivateMenu<GameOverMenu>();
		}

		/// <summary>
		/// Order matters. Arrest and damage state are updated before they are tested below, and a
		/// broken car takes precedence over an arrest in the same frame.
		/// </summary>
		protected override void UpdateGameMode()
		{
			UpdateArrest();
			UpdateWaypoint();
			UpdateCleanupProps();
			UpdateDamageBar();
			UpdateMainTimerDisplay();

			if (PlayerCar.CarDamage.IsCarBroken)
				OnPlayerCarBroken();
			else if (isPlayerArrested)
				OnPlayerArrested();

			var time = MainTimer.TimeStamp;
			// endAdCached limits the interstitial request to once per game mode instance.
			if (time.Seconds <= endAdCacheTime && !endAdCached)
			{
				var adManager = Management.AdManager.Instance;
				adManager.CacheInterstitial();
				endAdCached = true;
			}
		}

		protected virtual void OnPlayerArrested()
		{
			Finish(false);
		}

		protected virtual void OnPlayerCarBroken()
		{
			Finish(false);
		}

		/// <summary>
		/// The target is the fraction of health lost, so 75 of 100 gives 0.25. The bar eases toward
		/// it by deltaTime*10, about a sixth of the gap per frame at 60 fps. Lerp clamps its
		/// factor, so a frame longer than 0.1 s jumps straight to the target.
		/// </summary>
		protected void UpdateDamageBar()
		{
			if (hudDmgTime == null)
				return;

			var damageBar = hudDmgTime.BarDamage;
			var carDamage = PlayerCar.CarDamage;

			targetDamageBarProgress = 1f - carDamage.Health/carDamage.MaxHealth;

			damageBar.Progress = Mathf.Lerp(damageBar.Progress, targetDamageBarProgress, Time.deltaTime*10f);
		}

		private void UpdateCleanupProps()
		{
			if (disposingProps.Count == 0)
				return;

			// Finished props are collected here and removed after the loop, because the set cannot
			// change while it is enumerated. The list is only allocated when something is due.
			List<GameObject> disposedProps = null;
			foreach (var disposingProp in disposingProps)
			{
				propDisposalTimes[disposingProp] += Time.deltaTime;
				var disposalTime = propDisposalTimes[disposingProp];
				if (disposalTime >= PropDisposalTime)
				{
					if (disposedProps == null)
						disposedProps = new List<GameObject>();

					disposedProps.Add(disposingProp);
				}
			}

			if (disposedProps != null)
			{
				for (byte i = 0; i < disposedProps.Count; i++)
				{
					var disposedProp = disposedProps[i];
					disposingProps.Remove(disposedProp);
					propDisposalTimes.Remove(disposedProp);

					var effectManager = EffectManager.Instance;

					var particle = (ParticleSystem) Instantiate(effectManager.WoodBreakEffect, disposedProp.transform.position, Quaternion.identity);
					particle.transform.parent = transform;

					Destroy(disposedProp);

					var manager = AudioManager.Instance;

					// The integer overload of Random.Range excludes its upper bound, so the index
					// stays inside the list.
					var index = Random.Range(0, effectManager.WoodBreakingSounds.Count);
					var clip = effectManager.WoodBreakingSounds[index];

					manager.Play(clip);
				}
			}
		}

		/// <summary>
		/// Turns a new cop car toward the player and launches it at the player's current speed,
		/// scaled by difficulty. Example on Hard with the player at 20 m/s: the cop starts at 28
		/// m/s, gets 1.2 times the player's top speed, and gets the player's motor force plus 3.
		/// Any other difficulty value keeps scales of 1 and no bonus.
		/// </summary>
		protected virtual void ConfigureCopCar(Car copCar)
		{
			var player = WorldManager.Instance.MainPlayer;
			var car = (AdvancedCar) player.Controllable;
			var carTransform = car.transform;

			var moveDirection = carTransform.position - copCar.transform.position;
			var lookRotation = Quaternion.LookRotation(moveDirection);
			copCar.transform.rotation = lookRotation;

			var moveForceScale = 1f;
			var maxSpeedScale = 1f;
			var motorForceBonus = 0f;

			switch (Difficulty)
			{
				case Difficulty.Low:
					moveForceScale = 0.8f;
					maxSpeedScale = 0.8f;
					motorForceBonus = 0f;
					break;
				case Difficulty.Medium:
					moveForceScale = 1.25f;
					maxSpeedScale = 1.0f;
					motorForceBonus = 1f;
					break;
				case Difficulty.Hard:
					moveForceScale = 1.4f;
					maxSpeedScale = 1.2f;
					motorForceBonus = 3f;
					break;
			}

			copCar.rigidbody.velocity = moveDirection.normalized*(car.rigidbody.velocity.magnitude*moveForceScale);
			copCar.MaxSpeedKmh = car.MaxSpeedKmh*maxSpeedScale;
			copCar.MaxSteeringAngle = 50f;
			copCar.MotorForce = car.MotorForce + motorForceBonus;

			// Reuses an existing CopCarAI or adds one, then sets the player car as its chase
			// target.
			var agent = copCar.GetComponent<CopCarAI>() ?? copCar.gameObject.AddComponent<CopCarAI>();
			agent.Target = carTransform;
		}

		public void OnCopToPlayerContact(CopCarAI agent)
		{
			timeSinceLastCopToPlayerContact = 0f;
		}

		/// <summary>
		/// An arrest needs sustained contact while stopped. Contacts must keep arriving less than
		/// 0.5 s apart, and time only accumulates while the player's speed is below 0.3. Example:
		/// pinned at 0.1 m/s with steady contact, the arrest comes after PlayerArrestTime, 5 s by
		/// default. A half-second gap restarts the count, while moving during contact only pauses
		/// it.
		/// </summary>
		private void UpdateArrest()
		{
			if (isPlayerArrested)
				return;

			timeSinceLastCopToPlayerContact += Time.deltaTime;

			if (timeSinceLastCopToPlayerContact >= 0.5f)
			{
				currentCopToPlayerContactTime = 0f;
				return;
			}
			var player = WorldManager.Instance.MainPlayer;
			var controllable = player.Controllable;

			if (controllable.rigidbody.velocity.magnitude < 0.3f)
			{
				currentCopToPlayerContactTime += Time.deltaTime;
				if (currentCopToPlayerContactTime >= PlayerArrestTime)
					isPlayerArrested = true;
			}
		}

		/// <summary>
		/// Reads the difficulty from the current mission, not from this mode's Difficulty property.
		/// Any value outside the three cases gives "UnknownDifficulty".
		/// </summary>
		private string GetDifficultyKey()
		{
			var mission = MissionManager.Mission;
			var difficulty = mission.Difficulty;
			
			var difficultyKey = "UnknownDifficulty";
			switch (difficulty)
			{
				case Difficulty.Low:
					difficultyKey = "LowDifficulty";
					break;
				case Difficulty.Medium:
					difficultyKey = "MediumDifficulty";
					break;
				case Difficulty.Hard:
					difficultyKey = "HardDifficulty";
					break;
			}
			return difficultyKey;
		}

		/// <summary>
		/// Restarts at the first child and announces it, but only when the root has children.
		/// </summary>
		protected void SetWaypoints(Transform waypointsRoot)
		{
			waypoints = waypointsRoot;
			currentWaypointIndex = 0;

			if (CurrentWaypoint != null)
				OnNewWaypoint(CurrentWaypoint);
		}

		/// <summary>
		/// Example with the defaults: at 50 m the arrow points to the next waypoint, at 80 m it
		/// points to the current one, and under 30 m the index advances. Past the last child,
		/// OnWaypointsDepleted fires, and later calls return early because CurrentWaypoint is null.
		/// </summary>
		private void UpdateWaypoint()
		{
			if (waypoints == null || CurrentWaypoint == null)
				return;

			var distance = Vector3.Distance(PlayerCar.transform.position, CurrentWaypoint.position);

			if (distance < waypointPointNextDistance)
				PointToNextWaypoint();
			else
				PointToCurrentWaypoint();

			if (distance < waypointDistance)
			{
				currentWaypointIndex++;

				if (currentWaypointIndex < waypoints.childCount)
					OnNewWaypoint(CurrentWaypoint);
				else
					OnWaypointsDepleted();
			}
		}

		protected virtual void PointToWaypoint(Transform waypoint)
		{
			hudArrow.Pointer.target = waypoint;
		}

		protected virtual void PointToNextWaypoint()
		{
			if (NextWaypoint != null)
				PointToWaypoint(NextWaypoint);
		}

		protected virtual void PointToCurrentWaypoint()
		{
			PointToWaypoint(CurrentWaypoint);
		}
		/// <summary>
		/// Returns null when no route is set or the index is past the last child. Example: with
		/// three children, index 3 gives null.
		/// </summary>
		public Transform GetWaypoint(int index)
		{
			if (waypoints == null)
				return null;

			return index <= waypoints.childCount - 1 ? waypoints.GetChild(index) : null;
		}

		/// <summary>
		/// Hook that is called with each newly current waypoint; it does nothing here.
		/// </summary>
		protected virtual void OnNewWaypoint(Transform waypoint)
		{

		}

		/// <summary>
		/// Hook that is called once the final waypoint is reached; it does nothing here.
		/// </summary>
		protected virtual void OnWaypointsDepleted()
		{

		}
	}
}
