// One-off animator actions a human plays over its current state (the "action" animator parameter).
public enum AnimatorActions
{
	None,
	Win,
	Fear
}
