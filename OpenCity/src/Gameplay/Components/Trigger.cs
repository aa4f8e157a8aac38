/*
 * Box-collider trigger that raises OnTriggerEntered when something enters, by default only the
 * main player's vehicle. After firing, every subscriber is removed, so later entries call nobody.
 * With AutoDestroy set, the object is destroyed as well.
 */
using ZalvaTor.Core.Managers;
using ZalvaTor.World;
using UnityEngine;

namespace OpenCity.Gameplay.Components
{
    [RequireComponent( typeof( BoxCollider ) )]
    public class Trigger : MonoBehaviour
    {
        public delegate void TriggeredHandler( Trigger trigger );

        public event TriggeredHandler OnTriggerEntered;

        public bool AutoDestroy = true;

        public bool RestrictToPlayer = true;

        private void OnTriggerEnter( Collider collider )
        {
            if( RestrictToPlayer )
            {
                var worldManager = WorldManager.Instance;
                Player player = worldManager.MainPlayer;
                // Matching on attachedRigidbody lets any child collider of the player's vehicle
                // count.
                if( player == null
                    || player.Controllable == null
                    || player.Controllable.rigidbody == null
                    || collider.attachedRigidbody != player.Controllable.rigidbody )
                {
                    // Colliding something other than the player
                    return;
                }
            }

            if( OnTriggerEntered != null )
                OnTriggerEntered( this );

            // Clearing the event makes it fire at most once even when AutoDestroy is off; rejected
            // non-player entries return before this and leave it intact.
            OnTriggerEntered = null;

            if( AutoDestroy )
            {
                Destroy( gameObject );
            }
        }
    }
}
