using ZalvaTor.Gui.Hud.Parts;
using UnityEngine;

namespace OpenCity.Gameplay.GameModes.BankRobber
{
    public class BankRobberHudPart : HudPart
    {
        public TextMesh TextBestTime;
    }
}
