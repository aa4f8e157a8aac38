/*
 * A result menu for survival mode whose score is the time survived, read from the mode's main
 * timer. Best values are stored in PlayerPrefs as float seconds, and a longer time counts as
 * better. On stacking it hides the score panel and recentres the title. A loss also hides the
 * next-mission button.
 */
using UnityEngine;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.GameMode;
using ZalvaTor.Tools.Timing;
using OpenCity.Gui.Menus;

namespace OpenCity.Gameplay.GameModes.Survival 
{
	public class SurvivalResultMenu : ResultMenu<TimeStamp>
	{

		public override void OnStacked ()
		{
			base.OnStacked ();

			scoresRoot.gameObject.SetActive(false);
			textTitle.transform.localPosition = new Vector3(0, 1, 0);
		}
		
		protected override void OnPlayerLost ()
		{
			base.OnPlayerLost ();
			
			buttonNextMission.gameObject.SetActive (false);
		}
		
		protected override TimeStamp GetCurrent ()
		{
			GameModeManager gm = GameModeManager.Instance;
			// The cast throws if the active game mode is not a SurvivalGameMode.
			SurvivalGameMode survivalGameMode = (SurvivalGameMode)gm.GameMode;
			return survivalGameMode.MainTimer.TimeStamp;
		}
		
		protected override TimeStamp GetValue (string key)
		{
			// PlayerPrefs.GetFloat returns 0 for a missing key, so a key with no stored best reads
			// as zero seconds.
			return new TimeStamp (PlayerPrefs.GetFloat (key));
		}
		
		protected override void SetValue (string key, TimeStamp value)
		{
			PlayerPrefs.SetFloat (key, value.Seconds);
		}
		
		protected override bool IsBetterThan (TimeStamp input, TimeStamp compareTo)
		{
			return input.Seconds > compareTo.Seconds;
		}

		protected override string FormatString (TimeStamp value)
		{
			return value.ToString ();
		}
	}
}
