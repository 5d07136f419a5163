// A cover of the player's side; the one marked missionStartsHere is where the mission intro puts
// the player.
public class PlayerCover : Cover
{
	public Side side = Side.Right;
	public bool missionStartsHere;
}
