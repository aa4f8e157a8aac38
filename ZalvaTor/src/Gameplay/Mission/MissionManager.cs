/*
 * Keeps the current mission in static state, indexes the database by ID, and launches the
 * mission's game mode through GameModeManager on awake. Completion counts live in PlayerPrefs, and
 * each counted completion triggers an achievement check.
 */
using System.Collections.Generic;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.Achievement;
using ZalvaTor.Gameplay.GameMode;
using UnityEngine;

namespace ZalvaTor.Gameplay.Mission
{
	public class MissionManager : Manager<MissionManager>
	{
		private const string ppKeySegMissions = "MISSIONS";
		private const string ppKeySegCompletedCount = "COMPLETEDCOUNT";

		/// <summary>
		/// Static, so it is shared by every MissionManager and outlives any one of them.
		/// </summary>
		private static Mission _mission;

		/// <summary>
		/// Should progression be tracked while in the active mission.
		/// </summary>
		public static bool IsProgressBeingTracked { get; private set; }

		public static Mission Mission
		{
			get { return _mission; }
			set { SetMission( value, true ); }
		}

		public MissionDatabase MissionDatabase;
		public int TestMissionIndex = 2;
		private Dictionary<string, Mission> missionsByID;

		protected override void AwakeManager( )
		{
			missionsByID = new Dictionary<string, Mission>();
			foreach( var mission in MissionDatabase.Missions )
			{
				// A duplicate ID overwrites the earlier entry, so the last mission with that ID
				// wins.
				missionsByID[ mission.ID ] = mission;
			}

			// Start mission, this should happen right away
			// since this component is normally placed in the boot scene.
			if( GameModeManager.Instance != null )
				ActivateMission();
		}

		private void ActivateMission( )
		{
			// Without a chosen mission, the one at TestMissionIndex is used, and that index must
			// lie inside the list; a mission set through the property has progress tracking on.
			if( Mission == null )
				Mission = MissionDatabase.Missions[ TestMissionIndex ];

			if( Mission == null )
			{
				Debug.LogWarning( "No mission found. Unable to load a GameMode." );
				return;
			}

			Debug.Log( "Starting mission \"" + Mission.name + "\" with GameMode \"" + Mission.GameMode.name + "\"." );

			GameModeManager gmm = GameModeManager.Instance;
			gmm.SetGameMode( Mission.GameMode, true );
		}

		public Mission GetMissionByID( string missionID )
		{
			if( !missionsByID.ContainsKey( missionID ) )
			{
				Debug.LogWarning( "Mission with ID \"" + missionID + "\" could not be found." );
				return null;
			}

			return missionsByID[ missionID ];
		}

		public int GetMissionCompletionCount( string missionID )
		{
			return PlayerPrefs.GetInt( GetMissionCompletionCountKey( missionID ), 0 );
		}

		public void RegisterMissionCompletion( Mission mission )
		{
			// Completions are counted only when the mission was set with trackProgress true.
			if( !IsProgressBeingTracked )
				return;

			int currentCount = GetMissionCompletionCount( mission.ID );

			string key = GetMissionCompletionCountKey( mission.ID );
			PlayerPrefs.SetInt( key, currentCount + 1 ); // Increment mission completion count

			// Update achievement progress
			AchievementManager am = AchievementManager.Instance;
			am.VerifyAll();
		}

		private string GetMissionCompletionCountKey( string missionID )
		{
			// For the ID "m1", the key is MISSIONS_COMPLETEDCOUNT_m1.
			return ppKeySegMissions + "_" + ppKeySegCompletedCount + "_" + missionID;
		}

		/// <summary>
		/// Sets the tracking flag together with the mission; the Mission setter always passes true.
		/// </summary>
		public static void SetMission( Mission mission, bool trackProgress )
		{
			IsProgressBeingTracked = trackProgress;
			_mission = mission;
		}
	}
}
