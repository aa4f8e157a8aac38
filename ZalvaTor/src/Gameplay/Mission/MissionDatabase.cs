/*
 * Asset listing the missions that MissionManager indexes by ID and picks from.
 */
using System.Collections.Generic;
using ZalvaTor.Gui.Hud;
using ZalvaTor.Gui.Menu;
using UnityEngine;

namespace ZalvaTor.Gameplay.Mission
{
	public class MissionDatabase : ScriptableObject
	{
		public List<Mission> Missions = new List<Mission>();
	}
}
