/*
 * An achievement met once every listed mission has been completed at least once; unlocking makes
 * the given car prefab available in the garage and selects it. Two editor context-menu actions
 * help testing: one records a completion for each mission and then calls Verify, the other wipes
 * PlayerPrefs.
 */
using UnityEngine;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.Achievement;
using System.Collections.Generic;
using ZalvaTor.Gameplay.Mission;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar;
using OpenCity.Management;

namespace OpenCity.Gameplay 
{
	public class MissionAchievement : Achievement
	{
		public AdvancedCar UnlockCarPrefab;
		public List<Mission> Missions;

		protected override bool AreConditionsMet ()
		{
			MissionManager mm = MissionManager.Instance;
			if (mm == null)
				return false;

			// An empty Missions list passes this loop, so the conditions count as met whenever the
			// manager exists.
			foreach (Mission m in Missions) 
			{
				if (mm.GetMissionCompletionCount(m.ID) == 0)
					return false;
			}
			return true;
		}

		protected override void OnUnlocked ()
		{
			GarageManager gm = GarageManager.Instance;
			gm.SetCarUnlocked (UnlockCarPrefab, true);
			gm.SetSelectedCar (UnlockCarPrefab);
		}

		[ContextMenu("Test unlock")]
		public void TestUnlock()
		{
			MissionManager mm = MissionManager.Instance;
			foreach (Mission m in Missions) 
			{
				mm.RegisterMissionCompletion(m);
			}
			Verify();
		}

		[ContextMenu("Clear PP")]
		public void ClearPP()
		{
			// Removes every PlayerPrefs key, not just mission data, including saved control setups
			// and best scores.
			PlayerPrefs.DeleteAll();
		}
	}
}
