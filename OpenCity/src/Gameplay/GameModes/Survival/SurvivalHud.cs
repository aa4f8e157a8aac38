/*
 * Survival-mode HUD part type that adds no members to HudPart.
 */
using ZalvaTor.Gui.Hud.Parts;

namespace OpenCity.Gameplay.GameModes.Survival
{
	public class SurvivalHud : HudPart
	{
	}
}
