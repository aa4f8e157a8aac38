/*
 * Minimal game mode that spawns the player and car as soon as it awakes and does nothing per
 * update.
 */
using UnityEngine;

namespace OpenCity.Gameplay.GameModes.Default
{
    public abstract class DefaultGameMode : OcGameMode
    {
        protected override void AwakeGameMode()
        {
            SpawnPlayer();

            SpawnCar();
        }

        protected override void UpdateGameMode()
        {
        }
    }
}
