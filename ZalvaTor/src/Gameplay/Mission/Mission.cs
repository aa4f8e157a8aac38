/*
 * Inspector data for one mission: its ID, the GameMode prefab to launch, the level text and the
 * difficulty.
 */
using ZalvaTor.Gameplay.GameMode;
using ZalvaTor.Gui.Hud;
using ZalvaTor.Gui.Menu;
using UnityEngine;

namespace ZalvaTor.Gameplay.Mission
{
	public class Mission : MonoBehaviour
	{
		public string Name;
		public string ID;
		public GameMode.GameMode GameMode;
		public TextAsset Level;
		public Difficulty Difficulty;
	}
}
