using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Download notice shown in the shop while the selected item's content downloads: "x mb of y mb",
/// or no network. When the download is done the item refreshes its state, which makes the shop
/// reselect it and remove this notice.
/// </summary>
public class DLCLoadingInfo : NUIElement
{
	private CommonShopItem _item;
	private UILabel _label;
	private bool _downloaded;

	public static DLCLoadingInfo Create()
	{
		return NUIElement.Create<DLCLoadingInfo>();
	}

	void Awake()
	{
		GetComponent(ref _label, "Label");
	}

	public void Init(CommonShopItem item)
	{
		_item = item;
		_downloaded = false;
		_label.text = Strings.GetString("Downloading...");
	}

	void Update()
	{
		if (_item == null || _downloaded)
		{
			return;
		}
		float total;
		float down;
		var state = _item.GetDLCPacksState(out total, out down);
		if (state == DLCHandler.PacksState.Downloaded)
		{
			_downloaded = true;
			_item.RefreshState();
		}
		else if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			_label.text = Strings.GetString("No network connection.");
		}
		else
		{
			_label.text = Strings.GetStringFormat("{0:0.0} mb of {1:0} mb", Mathf.Max(down, 0f), Mathf.Max(total, 0f));
		}
	}
}
