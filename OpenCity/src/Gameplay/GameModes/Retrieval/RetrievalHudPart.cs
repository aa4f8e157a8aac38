/*
 * HUD part holding the text mesh that shows the delivery mission's best time.
 */
using ZalvaTor.Gui.Hud.Parts;
using UnityEngine;

namespace OpenCity.Gameplay.GameModes.Retrieval
{
	public class RetrievalHudPart : HudPart
	{
		public TextMesh TextBestTime;
	}
}
