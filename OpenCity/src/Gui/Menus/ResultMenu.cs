/*
 * Shows the end-of-round result screen for a game mode and keeps a best and a last score per mode
 * in PlayerPrefs, under keys supplied by the active OcGameMode. Subclasses choose the score type T
 * and define how it is read from the round, loaded, saved, compared and formatted. When the menu
 * is stacked it sets the title. On a win it runs ProcessScore, which updates the best record,
 * shows the previous last score and then stores the current one. The four buttons restart the
 * level, open more games, load the main menu or open mission selection.
 */
using ZalvaTor.Gui.Menu;
using OpenCity.Gameplay.GameModes;
using OpenCity.Management;
using UnityEngine;
using ZalvaTor.Core.Managers;

namespace OpenCity.Gui.Menus
{
    public abstract class ResultMenu<T> : ZalvaTor.Gui.Menu.Menu
        where T : System.IComparable<T>
    {
        public TextMesh textCurrent;
        public TextMesh textLast;
        public TextMesh textBest;
        public TextMesh textTitle;

        public Transform scoresRoot;

        public ZalvaTor.Gui.Components.Button buttonRestart;
        public ZalvaTor.Gui.Components.Button buttonMoreGames;
        public ZalvaTor.Gui.Components.Button buttonMainMenu;
        public ZalvaTor.Gui.Components.Button buttonNextMission;

        /// <summary>
        /// Null when the active game mode is not an OcGameMode, so the key properties and OnStacked
        /// need one to be running.
        /// </summary>
        protected OcGameMode GameMode
        {
            get { return ZalvaTor.Gameplay.GameMode.GameModeManager.Instance.GameMode as OcGameMode; }
        }

        // Values
        protected string keyBest { get { return GameMode.PlayerPrefsKeyBest; } }

        protected string keyLast { get { return GameMode.PlayerPrefsKeyLast; } }

        protected abstract T GetCurrent();

        /// <summary>
        /// May be called for a key that does not exist yet, and UpdateLast shows whatever this
        /// returns for a missing last key on the first recorded round.
        /// </summary>
        protected abstract T GetValue(string key);

        protected abstract void SetValue(string key, T value);

        /// <summary>
        /// This comparison alone decides the record, so each subclass defines whether a higher or a
        /// lower value is better.
        /// </summary>
        protected abstract bool IsBetterThan(T input, T compareTo);

        protected abstract string FormatString(T value);

        protected virtual void Awake()
        {
            // Connect onClick events
            buttonRestart.OnClicked += OnReplayClicked;
            buttonMoreGames.OnClicked += OnMoreGamesClicked;
            buttonMainMenu.OnClicked += OnMainMenuClicked;
            buttonNextMission.OnClicked += OnNextMissionClicked;

            disableBackButton = true;

            // The more-games button is shown only when the ad manager allows it.
            buttonMoreGames.gameObject.SetActive(AdManager.Instance.GmgEnabled);
        }

        private void Update()
        {
            // Escape goes to the main menu through LoadMainMenu, a different call from the one the
            // main-menu button uses.
            if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
            {
                ZalvaTor.Core.AwesomeCore.Instance.LoadMainMenu();
            }
        }

        protected void ConfigureTitle()
        {
            OcGameMode mode = ZalvaTor.Gameplay.GameMode.GameModeManager.Instance.GameMode as OcGameMode;

            Color color;
            // GetResultText returns the title text and fills the colour through its out parameter.
            textTitle.text = mode.GetResultText(out color);
            textTitle.color = color;
        }

        public override void OnStacked()
        {
            ConfigureTitle();
            if (GameMode.PlayerWon)
            {
                OnPlayerWon();
            }
            else
            {
                OnPlayerLost();
            }
        }

        protected virtual void OnPlayerWon()
        {
            ProcessScore();
        }

        protected virtual void OnPlayerLost()
        {
            // With the more-games button hidden, the restart button takes the next-mission
            // button's position; the next-mission button is not hidden here.
            if (!AdManager.Instance.GmgEnabled)
            {
                buttonRestart.transform.position = buttonNextMission.transform.position;
            }
        }

        protected void ProcessScore()
        {
            // The current value is read once and passed to both updates, so the best, last and
            // current texts all come from the same value.
            T current = GetCurrent();
            UpdateBest(current);
            UpdateLast(current);
            textCurrent.text = FormatString(current);
        }

        private void UpdateBest(T current)
        {
            // The key is checked separately so that a first round sets the record whatever
            // GetValue returns for a missing key. Example: stored best 120 and current 150 with
            // IsBetterThan(150, 120) true, so 150 is saved and shown.
            bool bestExists = PlayerPrefs.HasKey(keyBest);
            T best = GetValue(keyBest);

            if (!bestExists || IsBetterThan(current, best))
            {
                SetValue(keyBest, current);
                best = current;
            }

            textBest.text = FormatString(best);
        }

        private void UpdateLast(T current)
        {
            // The stored value is read and shown before it is overwritten, so the last text shows
            // the previous round and the current round becomes last for the next one.
            T last = GetValue(keyLast);
            textLast.text = FormatString(last);
            SetValue(keyLast, current);
        }

        /// <summary>
        /// ContextMenu lets this run from the component's Inspector menu; the keys come from
        /// GameMode, so a game mode must be active.
        /// </summary>
        [ContextMenu("Clear records")]
        private void ClearRecords()
        {
            PlayerPrefs.DeleteKey(keyBest);
            PlayerPrefs.DeleteKey(keyLast);
        }

        private void OnReplayClicked(ZalvaTor.Gui.Components.GuiComponent sender)
        {
            ZalvaTor.Core.AwesomeCore.Instance.RestartLevel();
        }

        private void OnMoreGamesClicked(ZalvaTor.Gui.Components.GuiComponent sender)
        {
            AdManager.Instance.ShowMoreGames();
        }

        private void OnMainMenuClicked(ZalvaTor.Gui.Components.GuiComponent sender)
        {
            ZalvaTor.Core.AwesomeCore.Instance.LoadLevel("MainMenu");
        }

        private void OnNextMissionClicked(ZalvaTor.Gui.Components.GuiComponent sender)
        {
            // Switches to MissionSelectMenu through MenuManager rather than loading a scene.
            MenuManager.Instance.ActivateMenu<MissionSelectMenu>();
        }
    }
}
