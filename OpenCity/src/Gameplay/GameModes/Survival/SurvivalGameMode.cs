/*
 * Survival mission in which the player must stay free until a countdown ends while police cars are
 * spawned and sent at them. Difficulty chooses the police spawn job and scales the survival time,
 * and the countdown starts once the chunks load. After loading, each frame runs the base checks,
 * where an arrest or a broken car means a loss. It then runs an anti-idle check that starts a
 * disqualification countdown after three seconds of standing still.
 */
using System.Collections;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.GameMode;
using ZalvaTor.Gameplay.Mission;
using ZalvaTor.Gui.Menu;
using ZalvaTor.Props.Vehicles.Cars.BaseCar;
using ZalvaTor.Tools.Timing;
using ZalvaTor.World;
using OpenCity.Gameplay.GameModes.Default;
using OpenCity.Gui.Hud.Parts;
using OpenCity.Gui.Menus;
using OpenCity.World.Traffic;
using UnityEngine;

namespace OpenCity.Gameplay.GameModes.Survival
{
	public class SurvivalGameMode : ChunkDefaultGameMode
	{
		/// <summary>
		/// Seconds of continuous standing still required before the disqualification countdown
		/// begins.
		/// </summary>
		private const float standingStillDetectionTime = 3f;

		private const string keyPrefix = "Survival";

		public TrafficSpawnJob PoliceSpawnJobLow;
		public TrafficSpawnJob PoliceSpawnJobMedium;

		public float SurvivalTime = 120f;

		private Coroutine standingStillCoroutine;
		private float currentStandingStillTime;

		public float MaxStandingStillTime = 5f;
		private float currentStandingStillDetectionTime;
		private Vector3 standingStillOriginPos;

		protected override void AwakeGameMode()
		{
			base.AwakeGameMode();

			var trafficManager = TrafficManager.Instance;
			// Medium and Hard both use the medium police job, and each spawned cop is set up
			// through ConfigureCopCar.
			var policeSpawnJob = Difficulty == Difficulty.Low ? PoliceSpawnJobLow : PoliceSpawnJobMedium;
			var instance = trafficManager.RegisterSpawnJob(policeSpawnJob);
			instance.OnCarSpawned += ConfigureCopCar;

			var multiplier = 1f;
			switch (Difficulty)
			{
				case Difficulty.Low:
					multiplier = 1f;
					break;
				case Difficulty.Medium:
					multiplier = 2f;
					break;
				case Difficulty.Hard:
					multiplier = 3f;
					break;
			}

			// The default 120 s becomes 120, 240 or 360 s for Low, Medium and Hard.
			SurvivalTime *= multiplier;
		}

		protected override void OnChunksLoaded()
		{
			base.OnChunksLoaded();

			MainTimer.StartCountDown(SurvivalTime, OnTimeReached);

			var fontProperties = MessageHudPart.FontProperties.Default;
			fontProperties.FontSize = 30;
			fontProperties.FontStyle = FontStyle.Italic;
			fontProperties.ViewportPosition = new Vector2(0.5f, 0.6f);

			// Example: 240 s gives "4 minutes", and exactly 60 s gives "1 minute".
			float minutes = SurvivalTime / 60f;
			string timeString = minutes > 1f ? "minutes" : "minute";
			hudMsg.ShowMessage("Try to survive for " + minutes + " " + timeString + "!\n" +
			                   "Standing still will result in disqualification.", 0.2f, 5f, 0.4f, fontProperties);
		}

		/// <summary>
		/// If the game mode is disabled, the timer callback is ignored instead of finishing with a
		/// win.
		/// </summary>
		private void OnTimeReached()
		{
			if (!enabled)
				return;

			Finish(true);
		}

		/// <summary>
		/// Before the countdown runs, the car counts as still only when its speed is under 5 and
		/// every wheel is grounded. Once the countdown runs, the car counts as still until it gets
		/// 15 m from where the countdown began.
		/// </summary>
		private bool IsPlayerCarStandingStill()
		{
			if (standingStillCoroutine != null)
			{
				float distance = Vector3.Distance(standingStillOriginPos, PlayerCar.transform.position);
				return distance < 15f;
			}

			var velocity = PlayerCar.rigidbody.velocity;

			bool isGrounded = true;
			for (byte i = 0; i < PlayerCar.WheelColliders.Count; i++)
			{
				var coll = PlayerCar.WheelColliders[i];
				if (!coll.isGrounded)
				{
					isGrounded = false;
					break;
				}
			}
			return velocity.magnitude < 5f && isGrounded;
		}

		protected override void UpdateGameMode()
		{
			if (!areChunksLoaded)
				return;
			base.UpdateGameMode();

			UpdateAntiStandingStill();
		}

		public override Menu GetResultMenu()
		{
			return MenuManager.Instance.GetMenu<SurvivalResultMenu>();
		}

		public override string GetResultText(out Color color)
		{
			if (PlayerWon)
			{
				color = Color.green;
				return "You survived!";
			}
			color = Color.red;
			return "You were arrested!";
		}

		protected override string GetKeyPrefix()
		{
			return keyPrefix;
		}

		/// <summary>
		/// Standing still adds to the detection time, and after 3 s the origin is recorded and the
		/// countdown starts. Any frame that is not still stops the countdown and clears the
		/// detection time. The countdown is started and stopped by name, because the string
		/// overload of StopCoroutine only stops coroutines started by name.
		/// </summary>
		private void UpdateAntiStandingStill()
		{
			var timeStamp = MainTimer.TimeStamp;
			var remaining = SurvivalTime - timeStamp.Seconds;
			if (remaining < 10f)
				return;

			if (IsPlayerCarStandingStill())
			{
				if (standingStillCoroutine == null)
				{
					currentStandingStillDetectionTime += Time.deltaTime;
					if (currentStandingStillDetectionTime >= standingStillDetectionTime)
					{
						standingStillOriginPos = PlayerCar.transform.position;
						standingStillCoroutine = StartCoroutine("UpdatePlayerCarStandingStill");
					}
				}
			}
			else
			{
				if (standingStillCoroutine != null)
				{
					StopCoroutine("UpdatePlayerCarStandingStill");
					standingStillCoroutine = null;
				}
				currentStandingStillDetectionTime = 0;
			}
		}

		/// <summary>
		/// With MaxStandingStillTime at 5, the loop shows 5, 4, 3, 2, 1 one second apart and then
		/// fails the mission, about 8 s of idling including detection.
		/// </summary>
		private IEnumerator UpdatePlayerCarStandingStill()
		{
			for (float i = MaxStandingStillTime + 1; (i -= 1f) > 0;)
			{
				hudMsg.ShowMessage("Disqualification in " + i + "...", 0.2f, 1.5f, 0.2f);
				yield return new WaitForSeconds(1f);
			}
			Finish(false);
		}
	}
}
