using ZalvaTor.Core;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.Achievement;
using ZalvaTor.Gameplay.Mission;
using ZalvaTor.Gui.Components;
using UnityEngine;

namespace OpenCity.Gui.Menus
{
    /// <summary>
    ///     GUI component that represents one mission in the mission select menu.
    /// </summary>
    public class MissionSlot : GuiComponent
    {
        public Mission Mission;
        public Mission PrecedingMission;
        public SpriteRenderer MissionUnlockedSpriteRenderer;

        private bool unlocked;

        /// <summary>
        /// Locked slots still run the base click behaviour but do not start the mission.
        /// </summary>
        public override void Click()
        {
            base.Click();

            if (!unlocked)
                return;

            MissionManager.Mission = Mission;
            AwesomeCore.Instance.LoadLevel("TheCity");
        }

        protected override void OnEnable()
        {
            // Lock state is recomputed every time the slot is enabled, so completions made since
            // the last visit are picked up.
            base.OnEnable();

            // verify that we have unlocked this mission
            VerifyUnlocked();
        }

        private void VerifyUnlocked()
        {
            var missionInstance = MissionManager.Instance;

            // mission unlocked if the preceding mission has been completed
            if (PrecedingMission == null || missionInstance.GetMissionCompletionCount(PrecedingMission.ID) > 0)
            {
                SetUnlocked(true);
            }
            else
            {
                SetUnlocked(false);
            }
        }

        private void SetUnlocked(bool unlocked)
        {
            this.unlocked = unlocked;
            // Without a lock icon only the state is kept.
            if (MissionUnlockedSpriteRenderer == null)
            {
                Debug.LogWarning("MissionSlot " + name + " is missing a lock icon!");
                return;
            }

            MissionUnlockedSpriteRenderer.gameObject.SetActive(!unlocked);
        }
    }
}
