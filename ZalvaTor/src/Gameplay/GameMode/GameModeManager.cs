using ZalvaTor.Core.Managers;
using UnityEngine;

namespace ZalvaTor.Gameplay.GameMode
{
	public class GameModeManager : Manager<GameModeManager>
	{
		protected GameMode gameMode;

		public GameMode GameMode
		{
			get { return gameMode; }
			set { SetGameMode( value, true ); }
		}

		protected override void AwakeManager( )
		{
			
		}

		public void StartGameMode()
		{
			if( gameMode == null || gameMode.HasStarted )
				return;

			gameMode.InternalStart();
		}

		public virtual void SetGameMode( GameMode gameModePrefab, bool autoStart = true )
		{
			// Works on a copy of the prefab, so each call creates a new game mode object and the
			// previous one is destroyed.
			if( gameMode != null )
				Destroy( gameMode.gameObject );
			gameMode = (GameMode) Instantiate( gameModePrefab );
			gameMode.transform.SetParent( transform, true );
			gameMode.InternalAwake();

			if( autoStart )
				StartGameMode();
		}
	}
}
