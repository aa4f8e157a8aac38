/*
 * Inspector helper that copies a BankRobberGameMode's waypoint chunk positions into its own
 * editable list through the Copy context-menu item.
 */
using System.Collections.Generic;
using OpenCity.Gameplay.GameModes.BankRobber;
using UnityEngine;

namespace OpenCity.Gameplay.GameModes
{
    public class ChunkPositionContainer : MonoBehaviour
    {
        public List<Vector2> Positions;

        public BankRobberGameMode target;

        [ContextMenu( "Copy" )]
        public void CopyFromTarget()
        {
            // Builds a new list, so edits here do not change the game mode's array.
            Positions = new List<Vector2>( target.WaypointPositions );
        }
    }
}
