using UnityEngine;

/// <summary>
/// Map icon sprite per mission class (the class before any "_" suffix), set on the NUI object;
/// classes not listed use defaultSprite. The two arrays pair up by index.
/// </summary>
public class MapIconsSetting : MonoBehaviour
{
	public string[] missionClasses = new string[0];
	public string[] spriteNames = new string[0];
	public string defaultSprite = "MapIconStory";

	public string GetSpriteName(string missionClass)
	{
		var pure = MissionData.GetPureMissionClass(missionClass);
		for (int i = 0; i < missionClasses.Length && i < spriteNames.Length; i++)
		{
			if (missionClasses[i] == pure)
			{
				return spriteNames[i];
			}
		}
		return defaultSprite;
	}
}
