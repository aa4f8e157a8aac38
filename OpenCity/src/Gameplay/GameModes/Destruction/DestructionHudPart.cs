/*
 * Holds the HUD text meshes for score, saved high score and pending combo that DestructionGameMode
 * writes.
 */
using ZalvaTor.Gui.Hud.Parts;
using UnityEngine;

namespace OpenCity.Gameplay.GameModes.Destruction
{
    public class DestructionHudPart : HudPart
    {
        public TextMesh TextScore;
        public TextMesh TextHighScore;
        public TextMesh TextScoreBuffer;
    }
}
