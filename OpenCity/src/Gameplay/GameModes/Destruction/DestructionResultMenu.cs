/*
 * Fills in the end-of-mission menu for the destruction mode. The generic ResultMenu gets the
 * current score from the active game mode and reads and writes records as PlayerPrefs ints. A
 * higher score counts as better, and scores are shown as plain numbers. On a loss the title also
 * shows score against target, and the record list and next-mission button are hidden.
 */
using OpenCity.Gui.Menus;
using UnityEngine;

namespace OpenCity.Gameplay.GameModes.Destruction
{
    public class DestructionResultMenu : ResultMenu<int>
    {
        protected override void OnPlayerWon()
        {
            base.OnPlayerWon();

            textTitle.text = "Mission completed!";
            textTitle.color = Color.green;
        }

        protected override void OnPlayerLost()
        {
            base.OnPlayerLost();

            var gm = (DestructionGameMode) GameMode;

            // Appends to the title the base class has already set rather than replacing it.
            textTitle.text += "\nScore: " + gm.Score + "/" + gm.TargetScore;
            textTitle.color = Color.red;

            scoresRoot.gameObject.SetActive(false);

            // The title is moved because the hidden scores area no longer sits below it.
            textTitle.transform.localPosition = new Vector3(0, 1, 0);
            buttonNextMission.gameObject.SetActive(false);
        }

        protected override int GetCurrent()
        {
            var gameModeMgr = ZalvaTor.Gameplay.GameMode.GameModeManager.Instance;
            var gm = (DestructionGameMode)gameModeMgr.GameMode;

            return gm.Score;
        }

        protected override int GetValue(string key)
        {
            return PlayerPrefs.GetInt(key);
        }

        protected override void SetValue(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }

        protected override bool IsBetterThan(int input, int compareTo)
        {
            return input > compareTo;
        }

        protected override string FormatString(int value)
        {
            return value.ToString();
        }
    }
}
