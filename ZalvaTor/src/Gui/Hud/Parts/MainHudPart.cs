/*
 * HUD part whose pause button, wired in Awake, opens the pause menu through `MenuManager`.
 */
using ZalvaTor.Gui.Components;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Menu;

namespace ZalvaTor.Gui.Hud.Parts {
	public class MainHudPart : HudPart {
		
		public Button buttonPause;
		
		void Awake() {
			buttonPause.OnClicked += OnPauseClicked;
		}

		void OnPauseClicked(GuiComponent sender) {
			MenuManager.Instance.ActivatePauseMenu();
		}
	}
}
