namespace ZalvaTor.Gameplay.Mission
{
	/// <summary>
	/// How hard a mission is played; game modes tune their opponents and timers by it.
	/// </summary>
	public enum Difficulty
	{
		Low,
		Medium,
		Hard
	}
}
