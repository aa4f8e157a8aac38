/*
 * Stores achievement unlocks in PlayerPrefs, one int per ID under a key built from fixed segments,
 * and checks every achievement in AchievementDatabase when the manager starts.
 */
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.Mission;
using UnityEngine;

namespace ZalvaTor.Gameplay.Achievement
{
	public class AchievementManager : Manager<AchievementManager>
	{
		private const string ppKeySegAchievements = "ACHIEVEMENTS";
		private const string ppKeySegUnlocked = "UNLOCKED";

		public AchievementDatabase AchievementDatabase;

		protected override void StartManager( )
		{
			VerifyAll();
		}

		public void UnlockAchievement( Achievement achievement )
		{
			UnlockAchievement( achievement.ID );
		}

		public void UnlockAchievement( string achievementID )
		{
			PlayerPrefs.SetInt( GetAchievementUnlockedKey( achievementID ), 1 );
		}

		public bool IsAchievementUnlocked( Achievement achievement )
		{
			return IsAchievementUnlocked( achievement.ID );
		}

		/// <summary>
		/// A key that was never set reads as 0, so unknown IDs count as locked; only the value 1
		/// counts as unlocked.
		/// </summary>
		public bool IsAchievementUnlocked( string achievementID )
		{
			return PlayerPrefs.GetInt( GetAchievementUnlockedKey( achievementID ), 0 ) == 1;
		}

		/// <summary>
		/// For the ID "speed", the key is ACHIEVEMENTS_UNLOCKED_speed.
		/// </summary>
		private string GetAchievementUnlockedKey( string achievementID )
		{
			return ppKeySegAchievements + "_" + ppKeySegUnlocked + "_" + achievementID;
		}

		/// <summary>
		/// Verify all achievements to see if the requirements are met.
		/// If requirements are met, an achievement is unlocked.
		/// </summary>
		public void VerifyAll( )
		{
			foreach( Achievement achievement in AchievementDatabase.Achievements )
			{
				achievement.Verify();
			}
		}
	}
}
