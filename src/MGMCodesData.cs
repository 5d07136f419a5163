/// <summary>
/// Settings of the invite codes; enabled shows their entry in the pause menu.
/// </summary>
public class MGMCodesData : BaseData {
	public bool enabled;
}
