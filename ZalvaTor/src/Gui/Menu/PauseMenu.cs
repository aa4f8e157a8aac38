/*
 * Pause screen. Being pushed mutes audio and pauses the game, and being popped restores volume to
 * 1 and unpauses. Resume pops it. Restart reloads "LoadingTheCity" and Quit loads
 * "LoadingMainMenu". Each button is wired only if it is assigned.
 */
using UnityEngine;
using ZalvaTor.Gui.Components;
using ZalvaTor.Core;
using ZalvaTor.Core.Managers;
using ZalvaTor.Audio;

namespace ZalvaTor.Gui.Menu {
	
	public class PauseMenu : Menu {
			
		public Button buttonResume, buttonRestart, buttonQuit;
		
		void Awake() {
			if(buttonResume) {
				buttonResume.OnClicked += OnResumeClicked;
			}
			if(buttonRestart) {
				buttonRestart.OnClicked += OnRestartClicked;
			}
			if(buttonQuit) {
				buttonQuit.OnClicked += OnQuitClicked;
			}
		}
		
		void OnResumeClicked(GuiComponent sender) {
			// `DeactivateMenu` then calls `OnUnstacked`, which clears the pause flag again and
			// restores volume.
			AwesomeCore.Instance.IsPaused = false;
			MenuManager menuManager = MenuManager.Instance;
			menuManager.DeactivateMenu();
		}
		
		void OnRestartClicked(GuiComponent sender) {			
			AwesomeCore core = AwesomeCore.Instance;
			core.LoadLevel("LoadingTheCity");
		}
		
		void OnQuitClicked(GuiComponent sender) {
			AwesomeCore core = AwesomeCore.Instance;
			core.LoadLevel("LoadingMainMenu");
		}
		
		public override void OnStacked () {
			AudioManager.Instance.Volume = 0f;
			AwesomeCore.Instance.IsPaused = true;
		}
		
		public override void OnUnstacked () {
			AudioManager.Instance.Volume = 1;
			AwesomeCore.Instance.IsPaused = false;
		}
		
	}
	
}
