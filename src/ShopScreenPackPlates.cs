using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shop's list of what a pack holds: one copy of the inactive "Template" child (with "Image"
/// and "Name") per item, spacing units apart downwards.
/// </summary>
public class ShopScreenPackPlates : MonoBehaviour
{
	public float spacing = 120f;

	private List<GameObject> _plates = new List<GameObject>();

	public void SetPackContent(bool visible, PackShopItem item)
	{
		foreach (var plate in _plates)
		{
			Destroy(plate);
		}
		_plates.Clear();

		gameObject.SetActive(visible);
		if (!visible || item == null)
		{
			return;
		}

		var template = transform.Find("Template").gameObject;
		template.SetActive(false);
		for (int i = 0; i < item.AllItemsInPack.Count; i++)
		{
			var content = item.AllItemsInPack[i];
			var plate = Instantiate(template) as GameObject;
			Util.SetParentAndReset(plate.transform, transform);
			Util.SetLocalY(plate.transform, -i * spacing);
			plate.SetActive(true);
			UIUtil.SetTexture(plate.transform.Find("Image").GetComponent<UITexture>(), content.imageTexture);
			plate.transform.Find("Name").GetComponent<UILabel>().text = content.name;
			_plates.Add(plate);
		}
	}
}
