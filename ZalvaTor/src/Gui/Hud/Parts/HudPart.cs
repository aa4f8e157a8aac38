/*
 * Base type that `HudManager` instantiates under the HUD transform and indexes by concrete type.
 */
using UnityEngine;

namespace ZalvaTor.Gui.Hud.Parts {
	public class HudPart : MonoBehaviour {
		
	}
}
