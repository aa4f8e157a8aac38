using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.Achievement;
using UnityEngine;

namespace OpenCity.Gui.Menus
{
    /// <summary>
    ///     MonoBehaviour that will disable a sprite if a car is unlocked and another 
    ///     if it is locked. Used for main menu and garage menu car icons.
    /// </summary>
    public class CarUnlockIndicator : MonoBehaviour
    {
        public Achievement CarAchievement;
        public SpriteRenderer SpriteUnlock;
        public SpriteRenderer SpriteCar;

        /// <summary>
        /// Locked cars keep the lock sprite and get their car sprite tinted dark grey; unlocked
        /// cars hide the lock sprite and keep the original tint.
        /// </summary>
        public void Awake()
        {
            var instance = AchievementManager.Instance;

            // enable only the right one
            if (instance.IsAchievementUnlocked(CarAchievement))
            {
                SpriteUnlock.enabled = false;
            }
            else
            {
                // Per-channel factor 0x42/0xff, about 0.26 of full brightness.
                var fac = 1f/0xff*0x42;
                SpriteCar.color = new Color(fac, fac, fac);
            }
        }
    }
}
