/*
 * Base for a game mode object that GameModeManager drives in two steps. InternalAwake creates
 * MainTimer, loads HUD parts and menus from the prefab lists and calls AwakeGameMode;
 * InternalStart then marks the mode as started and calls StartGameMode. Update forwards to
 * UpdateGameMode each frame. Finish ends the run once, records a win with MissionManager, stops
 * player input and calls OnFinished.
 */
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.Mission;
using ZalvaTor.Gui.Hud;
using ZalvaTor.Gui.Hud.Parts;
using ZalvaTor.Gui.Menu;
using ZalvaTor.Tools.Timing;
using ZalvaTor.World;
using UnityEngine;

namespace ZalvaTor.Gameplay.GameMode
{
	public abstract class GameMode : MonoBehaviour
	{
		#region Fields

		public HudPart[] HudPartPrefabs;
		public ZalvaTor.Gui.Menu.Menu[] MenuPrefabs;
		public Transform[] SpawnPoints;

		#endregion

		#region Properties

		public Timer MainTimer { get; protected set; }
		public bool HasStarted { get; private set; }
		public bool PlayerWon { get; protected set; }
		public bool HasFinished { get; protected set; }
		/// <summary>
		/// Reads from the static current mission, so a mission must be set before this is used.
		/// </summary>
		public Difficulty Difficulty { get { return MissionManager.Mission.Difficulty; } }
		#endregion

		#region Methods

		private void Awake( )
		{
		}

		private void Start( )
		{
		}

		public void InternalAwake( )
		{
			MainTimer = new Timer();

			LoadHudParts();
			LoadMenus();

			AwakeGameMode();
		}

		public void InternalStart( )
		{
			HasStarted = true;
			// Turns Update back on in case the component was disabled.
			enabled = true;
			StartGameMode();
		}

		protected virtual void AwakeGameMode( )
		{
		}

		public virtual void StartGameMode( )
		{
		}

		private void Update( )
		{
			UpdateGameMode();
		}

		public void LoadHudParts( )
		{
			HudManager hm = HudManager.Instance;
			foreach( var prefab in HudPartPrefabs )
			{
				hm.AddHudPartByPrefab<HudPart>( prefab );
			}
		}

		public void LoadMenus( )
		{
			MenuManager mm = MenuManager.Instance;
			foreach( ZalvaTor.Gui.Menu.Menu prefab in MenuPrefabs )
			{
				mm.InstantiateMenu( prefab );
			}
		}

		protected abstract void UpdateGameMode( );

		[ContextMenu("Clear records")]
		private void ClearRecords( )
		{
			// Deletes every PlayerPrefs key, including the achievement and mission records.
			PlayerPrefs.DeleteAll();
		}

		protected virtual void Finish( bool playerWon, bool disableGameMode = true )
		{
			// A second call returns at once, so a win or loss is handled only once.
			if( HasFinished )
				return;

			HasFinished = true;
			PlayerWon = playerWon;

			MainTimer.Enabled = false;

			if( playerWon )
			{
				// Completion is recorded only on a win, and MissionManager counts it only while it
				// tracks progress.
				RegisterMissionCompletion();
			}

			// Disable player input after finishing
			WorldManager wm = WorldManager.Instance;
			if( wm != null && wm.MainPlayer != null )
			{
				Player player = WorldManager.Instance.MainPlayer;
				player.ProcessInput = false;
				player.ResetInput();
			}

			// A disabled component no longer runs UpdateGameMode.
			if( disableGameMode )
				enabled = false;

			OnFinished( playerWon );
		}

		[ContextMenu("Finish win")]
		protected void TestFinishWin()
		{
			Finish( true, true );
		}

		[ContextMenu("Finish lose")]
		protected void TestFinishLose()
		{
			Finish( false, true );
		}

		protected void RegisterMissionCompletion()
		{
			Mission.Mission mission = MissionManager.Mission;
			var missionManager = MissionManager.Instance;
			missionManager.RegisterMissionCompletion( mission );

			Debug.Log( "Registered mission completion with ID " + mission.ID + "." );
		}

		protected virtual void OnFinished( bool playerWon )
		{

		}

		#endregion
	}
}
