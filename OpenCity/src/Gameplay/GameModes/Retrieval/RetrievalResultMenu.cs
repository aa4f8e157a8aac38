/*
 * Result screen for the delivery mission. Scores are TimeStamps read from the mission's main timer
 * and stored in PlayerPrefs as float seconds. On a loss, the screen hides the score area and the
 * next-mission button and moves the title up.
 */
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.GameMode;
using ZalvaTor.Tools.Timing;
using OpenCity.Gui.Menus;
using UnityEngine;

namespace OpenCity.Gameplay.GameModes.Retrieval
{
	public class RetrievalResultMenu : ResultMenu<TimeStamp>
	{
		protected override void OnPlayerLost()
		{
			base.OnPlayerLost();

			scoresRoot.gameObject.SetActive(false);

			textTitle.transform.localPosition = new Vector3(0, 1f, 0);
			buttonNextMission.gameObject.SetActive(false);
		}

		/// <summary>
		/// The cast throws if a game mode other than RetrievalGameMode is active.
		/// </summary>
		protected override TimeStamp GetCurrent()
		{
			var gameModeManager = GameModeManager.Instance;
			var retrievalGameMode = (RetrievalGameMode) gameModeManager.GameMode;
			return retrievalGameMode.MainTimer.TimeStamp;
		}

		protected override TimeStamp GetValue(string key)
		{
			return new TimeStamp(PlayerPrefs.GetFloat(key));
		}

		protected override void SetValue(string key, TimeStamp value)
		{
			PlayerPrefs.SetFloat(key, value.Seconds);
		}

		protected override bool IsBetterThan(TimeStamp input, TimeStamp compareTo)
		{
			return input.Seconds > compareTo.Seconds; // The higher the time, the better
		}

		protected override string FormatString(TimeStamp value)
		{
			return value.ToString();
		}
	}
}
