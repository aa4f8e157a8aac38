/*
 * Maps each of three buttons to the one mission set in its matching field and starts it by handing
 * it to MissionManager and then loading the city level; a fourth button leaves the menu through
 * MenuManager.
 */
using ZalvaTor.Core;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.Mission;
using ZalvaTor.Gui.Components;
using ZalvaTor.Gui.Menu;
using UnityEngine;

namespace OpenCity.Gui.Menus
{
    /// <summary>
    ///     Menu that allows choosing a random mission from a category.
    /// </summary>
    public class QuickGameMenu : Menu
    {
        public Button ButtonBankRobberClassic;
        public Button ButtonBankRobberEasy;
        public Button ButtonDestruction;
        public Button ButtonBack;

        /// <summary>
        /// Each field is paired with the button of the same name through the handlers below, so the
        /// mission each button starts is fixed rather than drawn at random.
        /// </summary>
        public Mission BankRobberClassicMission;
        public Mission BankRobberEasyMission;
        public Mission DestructionMission;


        /// <summary>
        /// Awake runs once per object, so each handler is attached once and stays attached while
        /// the menu is shown or hidden.
        /// </summary>
        private void Awake()
        {
            ButtonBankRobberClassic.OnClicked += OnBankRobberClassicClicked;
            ButtonBankRobberEasy.OnClicked += OnBankRobberEasyClicked;
            ButtonDestruction.OnClicked += OnDestructionClicked;
            ButtonBack.OnClicked += OnBackClicked;
        }

        private void OnBankRobberClassicClicked(GuiComponent sender)
        {
            StartMission(BankRobberClassicMission);
        }

        private void OnBankRobberEasyClicked(GuiComponent sender)
        {
            StartMission(BankRobberEasyMission);
        }

        private void OnDestructionClicked(GuiComponent sender)
        {
            StartMission(DestructionMission);
        }

        private void OnBackClicked(GuiComponent sender)
        {
            MenuManager.Instance.DeactivateMenu();
        }

        /// <summary>
        /// All three mission buttons go through here, so a change to how a mission starts applies
        /// to each of them.
        /// </summary>
        private void StartMission(Mission mission)
        {
            // The mission is set before the level load so it is in place when the level starts.
            MissionManager.SetMission(mission, true);
            AwesomeCore.Instance.LoadLevel("TheCity");
        }
    }
}
