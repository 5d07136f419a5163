/// <summary>
/// A story boss, named by MissionData.storyBoss; tier and order place it on the map.
/// </summary>
public class BossData : BaseData {
	public string name;
	public string image;
	public int tier;
	public int order;
}
