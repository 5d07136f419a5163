/// <summary>
/// Saved as an int: 0 once the level-up rewards are paid, above 0 while a level-up waits for them.
/// </summary>
public enum LevelUpStates {
	Resolved = 0,
	New = 1
}
