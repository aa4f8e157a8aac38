/*
 * Police car AI that chases the main player's controllable and reports contact to the game mode.
 * Start targets the player's controllable only if no Target was assigned and the world manager,
 * player and controllable all exist. UpdateAI then drives at the car's maximum speed. While the
 * cop touches the player's rigidbody, OnCollisionStay notifies the active game mode through
 * OnCopToPlayerContact if that mode is an OcGameMode.
 */
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay;
using ZalvaTor.World;
using OpenCity.Gameplay.GameModes;
using UnityEngine;

///<summary>
/// Drives towards the player.
/// 
/// - On contact with the player, the game mode is notified.
/// </summary>
public class CopCarAI : CarAI
{
    private void Start()
    {
        if( Target == null )
        {
            WorldManager worldManager = WorldManager.Instance;
            if( worldManager != null && worldManager.MainPlayer != null && worldManager.MainPlayer.Controllable != null )
            {
                Player player = worldManager.MainPlayer;
                Target = player.Controllable.transform;
            }
        }
    }

    /// <summary>
    /// Called every physics step while contact lasts, so the game mode can be notified many times
    /// for one collision.
    /// </summary>
    private void OnCollisionStay( Collision collision )
    {
        WorldManager worldManager = WorldManager.Instance;
        if( worldManager == null || worldManager.MainPlayer == null )
            return;

        Player player = worldManager.MainPlayer;
        Controllable controllable = player.Controllable;

        var rigidbody = collision.rigidbody;
        // The collision counts only when it is with the rigidbody of the player's controllable.
        if( rigidbody && controllable && rigidbody == controllable.rigidbody )
        {
            var gameModeManager = ZalvaTor.Gameplay.GameMode.GameModeManager.Instance;
            if( gameModeManager == null )
                return;

            if( gameModeManager.GameMode is OcGameMode )
            {
                var gameMode = (OcGameMode)gameModeManager.GameMode;
                gameMode.OnCopToPlayerContact( this );
            }
        }
    }

    protected override void UpdateAI()
    {
        DriveToTarget();
    }
}
