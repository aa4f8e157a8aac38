/*
 * Holds a distance text mesh and an objective pointer for a HUD part.
 */
using ZalvaTor.Gui.Hud.Components;
using ZalvaTor.Gui.Hud.Parts;
using UnityEngine;

namespace OpenCity.Gui.Hud.Parts 
{
	public class ArrowHudPart : HudPart 
	{
		public TextMesh TextDistance;
		public ObjectivePointer Pointer;
	}
}
