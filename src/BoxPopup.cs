/*
 * Runs a mystery-box draw: for three seconds it keeps re-rolling and showing a random item from
 * the named box, along with one valuable item the player does not own yet. When the countdown
 * ends, the last roll is granted, the reward button appears, and the result is logged to
 * analytics. Init must supply the box name before the first Update rolls.
 */
using System;
using System.Linq;
using UnityEngine;

public class BoxPopup : NUIPopup
{
	private string boxName;
	private CountdownTimer timer;
	private BoxData item;
	
	UILabel _titleLabel;
	UILabel _textLabel;
	UISimpleButton _button;
	UIGridLayout _buttons;
	
	public BoxPopup() : base()
	{
	}
	
	public static BoxPopup Open()
	{
		return NUIWindow.Open<BoxPopup>();
	}
	
	protected override void OnActivate()
	{
		UISprite title = AttachPrefab<UISprite>("PopupBack", transform);
		UIUtil.SetSize(title, 1100f, 600f);
		
		_titleLabel = AttachLabel(46, 900);
		SetZOrder(_titleLabel, -1);
		LayoutAbsolute(_titleLabel, UIAnchorCustom.Side.Top, 0, -100, title);
		_titleLabel.text = Zenmetor.Localization.Strings.GetString("Mystery box!");
		
		_textLabel = AttachLabel(34, 900);
		SetZOrder(_textLabel, -1);
		LayoutAbsolute(_textLabel, UIAnchorCustom.Side.Center, 0, 0, title);
		
		_buttons = (new GameObject("Buttons")).AddComponent<UIGridLayout>();
		Util.SetParentAndReset(_buttons.transform, transform);
		_buttons.Width = 1000;
		SetZOrder(_buttons, -1);
		LayoutAbsolute(_buttons, UIAnchorCustom.Side.Bottom, 0, 100, title);
		
		_button = AttachPrefab<UISimpleButton>("PopupButton", transform);
		_button.SetText(Zenmetor.Localization.Strings.GetString("Get reward"));
		_button.gameObject.SetActive(false);
		_button.onClick = Close;
		_buttons.AddItemInRow(_button.gameObject);
		
		// Created on activation and set to null once the reward is granted, so the granting branch
		// in Update runs only once.
		timer = new CountdownTimer(3f);
		
		base.OnActivate();
	}
	
	public void Init(string boxName)
	{
		this.boxName = boxName;
	}
	
	void Update()
	{
		if (timer != null)
		{
			// Keeps rolling even after the timer expires until at least one item exists, so the
			// final branch always has an item.
			if (timer.IsRunning() || item == null)
			{
				// The re-roll is gated by DoRarely, whose argument grows with the timer's progress
				// divided by 3.
				if (Util.DoRarely(this, "spin", timer.Progress() / 3.0f))
				{
					_textLabel.text = "";
					// Shows the first valuable item in the box that the player's weapons do not
					// already include; if there is none, only the rolled item is shown.
					BoxData valuable = BoxData.AllInBox(boxName).Where
					(
						(b) => b.IsValuable()
					).Where
					(
						(b) => !Singleton.playerInfo.weapons.HasWeapon(b.GetItem())
					).FirstOrDefault();
					if (valuable != null)
					{
						_textLabel.text += Zenmetor.Localization.Strings.GetStringFormat("You can get {0}", valuable.GetItemName());
					}
					_textLabel.text += "\n\n";
					
					
					// Each roll overwrites the item, so the item shown last is the one granted.
					item = BoxData.GetFromBox(boxName);
					_textLabel.text += item.GetItemName();
				}
			}
			else
			{
				_textLabel.text = Zenmetor.Localization.Strings.GetStringFormat("\n\nYou got: {0}", item.GetItemName());
				_button.gameObject.SetActive(true);
				timer = null;
				
				string analyticsArg = "";
				// Numeric rewards are applied to stats by key and logged as key plus amount, for
				// example "sc_100"; a numeric key outside these four cases grants nothing but is
				// still logged.
				if (BoxData.numerics.Contains(item.item))
				{
					analyticsArg = item.item + "_" + item.amount.ToString();
					StatsSave.Controller stats = Singleton.playerInfo.stats;
					
					switch (item.item)
					{
					case "xp":
						stats.xp += item.amount;
						break;
					case "sc":
						stats.EarnMoney("soft", item.amount, "MysteryBox", "Reward", "CREDIT_IN_GAME_AWARD");
						break;
					case "hc":
						stats.EarnMoney("hard", item.amount, "MysteryBox", "Reward", "CREDIT_IN_GAME_AWARD");
						break;
					case "rp":
						stats.EarnRP(item.amount, "MysteryBox", "Reward");
						break;
					default:
						break;
					}
				}
				else
				{
					CommonShopItem shop = Singleton.shopData.GetShopItem(item.GetItem()) as CommonShopItem;
					analyticsArg = shop.nameId;
					// Other items are given through their shop entry once per unit, so an amount
					// of 3 calls Give three times.
					for (int i = 0; i < item.amount; i++)
					{
						shop.Give();
					}
				}
				
				GameAnalytics.LogMysteryBoxContent(boxName, "", analyticsArg);
			}
		}
	}
}
