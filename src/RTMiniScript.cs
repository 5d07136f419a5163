// A MiniScript that counts real time, so it runs on while the game is paused or slowed.
public class RTMiniScript : MiniScript
{
	protected override float DeltaTime()
	{
		return TimeControl.realTimeDelta;
	}
}
