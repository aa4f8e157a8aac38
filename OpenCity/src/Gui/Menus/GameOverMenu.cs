/*
 * On stacking, this menu shows the active game mode's result text in its colour and waits 2
 * seconds. If an interstitial ad is cached, it shows the ad and waits 2 more seconds. Then it
 * switches to the game mode's result menu.
 */
using System.Collections;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Menu;
using UnityEngine;
using OpenCity.Gameplay.GameModes;
using OpenCity.Management;

namespace OpenCity.Gui.Menus 
{
	public class GameOverMenu : Menu 
	{
		public TextMesh TextTitle;
		public Menu FollowupMenu { get; set; }
		private OcGameMode gameMode;

		public override void OnStacked ()
		{
			// The active mode must be an OcGameMode, because 'as' yields null otherwise.
			gameMode = ZalvaTor.Gameplay.GameMode.GameModeManager.Instance.GameMode as OcGameMode;

			Color col;
			// The colour comes back through the out parameter together with the text.
			TextTitle.text = gameMode.GetResultText (out col);
			TextTitle.color = col;

			StartCoroutine(UpdateShowAd());
		}

		private IEnumerator UpdateShowAd()
		{
			yield return new WaitForSeconds(2f);
			
			AdManager adMan = AdManager.Instance;
			if (adMan.IsAdCached())
			{
				Debug.Log ("Showing GameOver ad...");
				adMan.ShowInterstitial();
				yield return new WaitForSeconds(2f);
			}
			else 
			{
				Debug.LogWarning("Can't show GameOver ad because it is not cached.");
			}
			
			MenuManager mm = MenuManager.Instance;
			// Runs whether or not an ad was shown.
			mm.ActivateMenu(gameMode.GetResultMenu());
		}
	}
}
