/*
 * Pause screen for a level. Stacking it silences audio and sets the core pause flag; unstacking
 * restores the volume from SoundEnabled and clears the flag. Its buttons resume, restart, return
 * to the main menu, toggle sound, or switch the car controller setup on the HUD's CarHudPart when
 * one exists. Every controller change, and every enable of the menu, refreshes three indicator
 * sprites from the current setup.
 */
using ZalvaTor.Audio;
using ZalvaTor.Core;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Components;
using ZalvaTor.Gui.Hud;
using ZalvaTor.Gui.Menu;
using OpenCity.Gui.Hud.Parts;
using OpenCity.Management;
using UnityEngine;

namespace OpenCity.Gui.Menus
{
    public class OcPauseMenu : Menu
    {
        public Button buttonResume;
        public Button buttonRestart;
        public Button buttonQuit;
        public Button buttonSound;

        public Button buttonInputSteeringWheel;
        public Button buttonInputArrows;
        public Button buttonInputGyroscope;

        public SpriteRenderer indicatorSteeringWheel;
        public SpriteRenderer indicatorArrows;
        public SpriteRenderer indicatorGyroscope;

        public Sprite spriteStatusEnabled;
        public Sprite spriteStatusDisabled;

        private void Awake()
        {
            // attach buttons
            buttonResume.OnClicked += OnResumeClicked;
            buttonRestart.OnClicked += OnRestartClicked;
            buttonQuit.OnClicked += OnQuitClicked;
            buttonSound.OnClicked += OnSoundClicked;

            buttonInputSteeringWheel.OnClicked += OnInputSteeringWheelClicked;
            buttonInputArrows.OnClicked += OnInputArrowsClicked;
            buttonInputGyroscope.OnClicked += OnInputGyroscopeClicked;
        }

        private void OnEnable()
        {
            // fetch controller settings
            UpdateInputButtons();
        }

        private void OnResumeClicked(GuiComponent sender)
        {
            // Clears the pause flag before deactivating; OnUnstacked clears it as well.
            AwesomeCore.Instance.IsPaused = false;
            MenuManager.Instance.DeactivateMenu();
        }

        private void OnRestartClicked(GuiComponent sender)
        {
            // The pending-ad flag is set before RestartLevel, so it is already in place when the
            // level restarts.
            AdManager.IsAdPending = true;
            AwesomeCore.Instance.RestartLevel();
        }

        private void OnQuitClicked(GuiComponent sender)
        {
            AwesomeCore.Instance.LoadLevel("MainMenu");
        }

        public override void OnStacked()
        {
            // mute sounds
            AudioManager.Instance.Volume = 0f;
            // Volume is zeroed instead of touching SoundEnabled, so the player's sound setting
            // survives the pause.
            AwesomeCore.Instance.IsPaused = true;
        }

        public override void OnUnstacked()
        {
            // unmute sounds
            var audioManager = AudioManager.Instance;
            // OnSoundClicked only flips SoundEnabled; this line turns that setting into a volume
            // of 1 or 0.
            audioManager.Volume = audioManager.SoundEnabled ? 1f : 0f;
            AwesomeCore.Instance.IsPaused = false;
        }

        private void OnSoundClicked(GuiComponent sender)
        {
            // toggle sound state
            var audioManager = AudioManager.Instance;
            audioManager.SoundEnabled = !audioManager.SoundEnabled;
        }

        private void OnInputSteeringWheelClicked(GuiComponent sender)
        {
            // Without a CarHudPart the click changes nothing, and UpdateInputButtons returns
            // early, so the indicators keep their sprites.
            var carPart = HudManager.GetHudPart<CarHudPart>();
            if (carPart != null)
                carPart.Setup = CarHudPart.ControllerSetup.WheelSlider;

            UpdateInputButtons();
        }

        private void OnInputArrowsClicked(GuiComponent sender)
        {
            var carPart = HudManager.GetHudPart<CarHudPart>();
            if (carPart != null)
                carPart.Setup = CarHudPart.ControllerSetup.ArrowPedals;

            UpdateInputButtons();
        }

        private void OnInputGyroscopeClicked(GuiComponent sender)
        {
            var carPart = HudManager.GetHudPart<CarHudPart>();
            if (carPart != null)
                carPart.Setup = CarHudPart.ControllerSetup.GyroPedals;
            UpdateInputButtons();
        }

        /// <summary>
        /// Each indicator gets spriteStatusEnabled only when Setup equals its own value, so at most
        /// one shows as enabled. Runs on enable and after every controller click.
        /// </summary>
        private void UpdateInputButtons()
        {
            var carPart = HudManager.GetHudPart<CarHudPart>();

            // might not exist
            if (carPart == null)
                return;

            // enable the correct indicator
            indicatorSteeringWheel.sprite = carPart.Setup == CarHudPart.ControllerSetup.WheelSlider
                ? spriteStatusEnabled
                : spriteStatusDisabled;
            indicatorArrows.sprite = carPart.Setup == CarHudPart.ControllerSetup.ArrowPedals
                ? spriteStatusEnabled
                : spriteStatusDisabled;
            indicatorGyroscope.sprite = carPart.Setup == CarHudPart.ControllerSetup.GyroPedals
                ? spriteStatusEnabled
                : spriteStatusDisabled;
        }
    }
}
