using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Badge on a home button. A sale badge shows while any ready item of its shop groups is on sale;
/// a copy marked isQuestBadge shows the number of open quests instead.
/// </summary>
public class SaleBadge : MonoBehaviour
{
	public GameObject saleBadge;
	public UILabel saleLabel;
	public bool isQuestBadge;

	public void Init(List<string> groupNames)
	{
		int count = 0;
		foreach (var groupName in groupNames)
		{
			var group = Singleton.shopData.shopConfig.FindGroup(groupName);
			if (group == null)
			{
				continue;
			}
			foreach (var reference in group.itemRefs)
			{
				var item = reference.item as CommonShopItem;
				if (item != null && item.readyToShow && item.IsOnSale())
				{
					count++;
				}
			}
		}
		saleLabel.text = Strings.GetString("SALE");
		gameObject.SetActive(count > 0);
	}

	public void QuestRefresh()
	{
		if (!isQuestBadge)
		{
			return;
		}
		int count = GQuestWrapper.Instance.GetQuestCount();
		saleLabel.text = count.ToString();
		gameObject.SetActive(count != 0 && PlayGameServicesHelper.isSignedIn);
	}
}
