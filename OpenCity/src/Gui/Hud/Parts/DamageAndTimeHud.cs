/*
 * Holds a time text mesh and a damage bar for a HUD part.
 */
using ZalvaTor.Gui.Components;
using ZalvaTor.Gui.Hud.Parts;
using UnityEngine;

namespace OpenCity.Gui.Hud.Parts 
{
	public class DamageAndTimeHud : HudPart 
	{
		public TextMesh TextCurrentTime;
		public Bar BarDamage;
	}
}
