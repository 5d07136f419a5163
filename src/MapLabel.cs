using UnityEngine;

/// <summary>
/// Text placed on the missions map, on the "MapLabel" element's label.
/// </summary>
public class MapLabel : MonoBehaviour
{
	public UILabel label;

	public void Init(string text)
	{
		label.text = text;
	}
}
