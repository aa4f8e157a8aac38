/*
 * Asset holding the list of achievements that AchievementManager.VerifyAll checks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalvaTor.Gameplay.Mission
{
	public class AchievementDatabase : ScriptableObject
	{
		public List<Achievement.Achievement> Achievements = new List<Achievement.Achievement>();
	}
}
