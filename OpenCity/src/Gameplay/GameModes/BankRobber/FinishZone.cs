/*
 * Trigger volume that tells the active BankRobberGameMode when the main player's vehicle enters
 * it. Awake makes the required BoxCollider a trigger. OnTriggerEnter compares the entering
 * collider's attached rigidbody with the player's controllable and then calls OnFinishReached.
 */
using ZalvaTor.Core.Managers;
using UnityEngine;

namespace OpenCity.Gameplay.GameModes.BankRobber
{
    [RequireComponent( typeof( BoxCollider ) )]
    public class FinishZone : MonoBehaviour
    {
        private void Awake()
        {
            collider.isTrigger = true;
        }

        void OnTriggerEnter( Collider collider )
        {
            var worldManager = WorldManager.Instance;
            var player = worldManager.MainPlayer;
            var controllable = player.Controllable;

            if( collider != null && controllable != null && collider.attachedRigidbody == controllable.rigidbody )
            {
                // Player entered finish zone
                var gameModeManager = ZalvaTor.Gameplay.GameMode.GameModeManager.Instance;
                // The cast throws unless the active game mode is a BankRobberGameMode.
                var bankRobberGameMode = (BankRobberGameMode)gameModeManager.GameMode;
                bankRobberGameMode.OnFinishReached();
            }
        }
    }
}
