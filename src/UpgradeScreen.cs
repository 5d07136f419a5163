using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Upgrade tree of one entity: the stats tree of the player ("player"), or the tree of a weapon or
/// costume (its id). A plate per node sits at its row and column; the right panel describes the
/// selected node and buys through its plate: Buy1 with the first price (a breakthrough opens the
/// chance popup), Buy2 with the second, and finishing a running upgrade now for hard currency.
/// </summary>
public class UpgradeScreen : BaseHomeScreen
{
	private const float ColumnStep = 150f;
	private const float RowStep = 230f;

	public static UpgradeScreen Open()
	{
		return NUIWindow.Open<UpgradeScreen>();
	}

	private Transform _tree;
	private UILabel _titleLabel;
	private UILabel _nameLabel;
	private UILabel _stateLabel;
	private UIMainButton _button1;
	private UIMainButton _button2;
	private UpgradeNodesSettings _settings;

	private List<UpgradeTreeNodePlate> _plates = new List<UpgradeTreeNodePlate>();
	private UpgradeTreeNodePlate _selectedPlate;

	void Awake()
	{
		GetComponent(ref _tree, "Tree");
		GetComponent(ref _titleLabel, "TitleLabel");
		GetComponent(ref _nameLabel, "Right/NameLabel");
		GetComponent(ref _stateLabel, "Right/StateLabel");
		GetComponent(ref _button1, "Right/Button1");
		GetComponent(ref _button2, "Right/Button2");
		_settings = Util.GetOrAddComponent<UpgradeNodesSettings>(gameObject);

		_button1.onClick = () => Buy(true);
		_button2.onClick = () => Buy(false);
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		Home.instance.SwitchView(Home.Views.OnlyBack);
	}

	protected override void OnDeactivate()
	{
		Clear();
		base.OnDeactivate();
	}

	public void OpenStatsTree()
	{
		OpenTree("stats", "player", Strings.GetString("STATS"));
	}

	public void OpenTree(WeaponShopItem item)
	{
		var weapon = item.GetWeaponData();
		OpenTree(weapon.upgradeTreeId, weapon.id, item.name);
	}

	public void OpenTree(CostumeShopItem item)
	{
		OpenTree(item.GetUpgradeTreeId(), item.GetUpgradeTreeEntity(), item.name);
	}

	private void OpenTree(string treeId, string entityId, string title)
	{
		Clear();
		_titleLabel.text = title;

		var tree = Singleton.data.upgradeTrees[treeId];
		foreach (var node in tree.GetAllNodes())
		{
			UpgradeTreeNodePlate plate = node.GetUpgradeType() == UpgradeTreeData.UpgradeType.BreakThrough
				? (UpgradeTreeNodePlate)UpgradeTreeNodePlateBreakthrough.Create()
				: UpgradeTreeNodePlateCommon.Create();
			Util.SetParentAndReset(plate.cachedTransform, _tree);
			Util.SetLocal(plate.cachedTransform, node.posCol * ColumnStep, -node.posRow * RowStep, -5f);
			plate.Init(node, entityId, _settings);
			plate.onClick = SelectPlate;
			_plates.Add(plate);
		}

		// The first node that can be bought is shown, else the root.
		var first = _plates.FirstOrDefault(p => p.state == UpgradeTreeNodePlate.State.Available)
			?? _plates.FirstOrDefault(p => p.node == tree.rootNode);
		SelectPlate(first);
	}

	/// <summary>
	/// Selects the node's plate; center moves the tree so the plate is in the middle.
	/// </summary>
	public void SelectPlate(UpgradeTreeData.NodeData node, bool center)
	{
		var plate = _plates.FirstOrDefault(p => p.node == node);
		if (plate == null)
		{
			return;
		}
		SelectPlate(plate);
		if (center)
		{
			Util.SetLocalX(_tree, -plate.cachedTransform.localPosition.x);
		}
	}

	private void SelectPlate(UpgradeTreeNodePlate plate)
	{
		if (_selectedPlate != null && _selectedPlate != plate)
		{
			_selectedPlate.selected = false;
		}
		_selectedPlate = plate;
		if (plate != null && plate.CanBeSelected())
		{
			plate.selected = true;
		}
		RefreshPanel();
	}

	private void Buy(bool firstPrice)
	{
		if (_selectedPlate == null)
		{
			return;
		}
		if (firstPrice)
		{
			_selectedPlate.Buy1();
		}
		else
		{
			_selectedPlate.Buy2();
		}
		RefreshAll();
	}

	private void Clear()
	{
		_plates.ForEach(p => p.Remove());
		_plates.Clear();
		_selectedPlate = null;
	}

	// A node bought or finished may open its neighbours, so every plate rechecks its state.
	private void RefreshAll()
	{
		_plates.ForEach(p => p.UpdateState());
		RefreshPanel();
	}

	private void RefreshPanel()
	{
		var plate = _selectedPlate;
		_nameLabel.text = plate != null ? plate.GetDescription() : string.Empty;
		_button1.gameObject.SetActive(false);
		_button2.gameObject.SetActive(false);
		_stateLabel.text = string.Empty;
		if (plate == null)
		{
			return;
		}

		var node = plate.node;
		switch (plate.state)
		{
		case UpgradeTreeNodePlate.State.Locked:
			_stateLabel.text = Strings.GetString("LOCKED");
			break;
		case UpgradeTreeNodePlate.State.Available:
			_stateLabel.text = plate.justFailed ? Strings.GetString("FAILED") : string.Empty;
			ShowButton(_button1, node.price1, node.currency1);
			ShowButton(_button2, node.price2, node.currency2);
			break;
		case UpgradeTreeNodePlate.State.Upgrading:
			var upgrade = plate.GetUpgrade();
			_stateLabel.text = upgrade != null ? Util.ToRBCStyleString(upgrade.GetUpgradeTimeLeft(), true) : string.Empty;
			_button1.gameObject.SetActive(true);
			_button1.SetStyle(UIMainButton.Style.Positive);
			_button1.SetText(Strings.GetString("FINISH NOW"), UIUtil.FormatHcCurrencyString(node.instantHC));
			break;
		case UpgradeTreeNodePlate.State.Upgraded:
			_stateLabel.text = Strings.GetString("UPGRADED");
			break;
		}
	}

	private void ShowButton(UIMainButton button, int price, string currency)
	{
		if (price <= 0 || string.IsNullOrEmpty(currency))
		{
			return;
		}
		button.gameObject.SetActive(true);
		button.SetStyle(UIMainButton.Style.Positive);
		button.pressSound = "menu_upgrade_purchased";
		button.SetText(Strings.GetString("UPGRADE"), UIUtil.FormatCurrencyString(price, currency, true));
	}

	void Update()
	{
		// A sequence that ended, or a timed upgrade that finished, changes what the panel shows.
		foreach (var plate in _plates)
		{
			if (plate.stateChanged)
			{
				plate.stateChanged = false;
				RefreshAll();
				return;
			}
		}
		if (_selectedPlate != null && Util.DoRarely(this, "upgrade_timer", 1f))
		{
			RefreshAll();
		}
	}
}
