/*
 * Holds one text mesh reference for a HUD part.
 */
using ZalvaTor.Gui.Hud.Parts;
using UnityEngine;

namespace OpenCity.Gui.Hud.Parts 
{
	public class CountdownHudPart : HudPart
	{
		public TextMesh textCountdown;
	}
}
