/*
 * Base for one achievement: Verify skips it when AchievementManager already has its ID stored as
 * unlocked, and otherwise unlocks it once the subclass reports its conditions met.
 */
using ZalvaTor.Core.Managers;
using UnityEngine;

namespace ZalvaTor.Gameplay.Achievement
{
	public abstract class Achievement : MonoBehaviour
	{
		public string ID;

		protected abstract bool AreConditionsMet( );
		protected abstract void OnUnlocked( );

		public void Verify( )
		{
			AchievementManager am = AchievementManager.Instance;

			if( am.IsAchievementUnlocked( this ) )
				return;

			if( AreConditionsMet() )
				Unlock();
		}

		/// <summary>
		/// Stores the unlock before OnUnlocked runs.
		/// </summary>
		protected virtual void Unlock( )
		{
			Debug.Log( "Achievement unlocked: " + this.name );
			AchievementManager am = AchievementManager.Instance;
			am.UnlockAchievement( this );
			OnUnlocked();
		}
	}
}
