/*
 * Result screen for the bank robber mode that scores runs by elapsed time. It supplies the base
 * ResultMenu with the current time from the active mode's MainTimer. Times are read and written as
 * float seconds in PlayerPrefs, and fewer seconds rank better. On a loss the score area and
 * next-mission button are hidden and the title moves up.
 */
using ZalvaTor.Gameplay.GameMode;
using ZalvaTor.Tools.Timing;
using OpenCity.Gui.Menus;
using ZalvaTor.Core.Managers;

namespace OpenCity.Gameplay.GameModes.BankRobber
{
    public class BankRobberResultMenu : ResultMenu<TimeStamp>
    {
        private const string keyPrefix = "BankRobber";

        protected override void OnPlayerLost()
        {
            base.OnPlayerLost();
            scoresRoot.gameObject.SetActive( false );
            
            textTitle.transform.localPosition = new UnityEngine.Vector3(0f, 1f, 0f);

            // No next mission
            buttonNextMission.gameObject.SetActive( false );
        }

        protected override TimeStamp GetCurrent()
        {
            var gameModeManager = GameModeManager.Instance;
            // The cast requires the active game mode to be a BankRobberGameMode; any other mode
            // throws InvalidCastException.
            BankRobberGameMode gameMode = (BankRobberGameMode)gameModeManager.GameMode;
            return gameMode.MainTimer.TimeStamp;
        }

        protected override TimeStamp GetValue( string key )
        {
            return new TimeStamp( UnityEngine.PlayerPrefs.GetFloat( key ) );
        }

        protected override void SetValue( string key, TimeStamp value )
        {
            UnityEngine.PlayerPrefs.SetFloat( key, value.Seconds );
        }

        protected override bool IsBetterThan( TimeStamp input, TimeStamp compareTo )
        {
            // Lower is better: 95 seconds beats a stored 120.
            return input.Seconds < compareTo.Seconds;
        }

        protected override string FormatString( TimeStamp value )
        {
            return value.ToString();
        }
    }
}
