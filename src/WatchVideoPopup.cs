/*
 * Dialog that either offers a reward video or, with isReward set, shows and grants the reward. The
 * reward is a shop item when the placement names one and energy otherwise, and a claim gives the
 * item or adds the energy while Init runs. Awake finds the child widgets, Start sets the main
 * button's look and wires the close button, and activation plays a notification sound.
 */
using UnityEngine;
using Zenmetor;
using Zenmetor.Localization;
using Zenmetor.Plugins.AAds;
using Zenmetor.SoundManager;

public class WatchVideoPopup : NUIPopup
{
	public static WatchVideoPopup Open()
	{
		return NUIWindow.Open<WatchVideoPopup>();
    }
	
	private UIPopupTitle _title;
    private UILabel _textLabel;
    private UILabel _textLabel2;
	private UITexture _itemTexture;

	private UIMainButton _button2;

	private UILabel _speakerLabel;
	
	private UIBaseButton _closeButton;

    void Awake()
    {
		GetComponent(ref _title, "Title");
		GetComponent(ref _textLabel, "TextLabel");
		GetComponent(ref _textLabel2, "TextLabel2");
		GetComponent(ref _button2, "Button2");
		GetComponent(ref _speakerLabel, "SpeakerInfo/Label");
		GetComponent(ref _itemTexture, "ItemTexture");
		GetComponent(ref _closeButton, "CloseButton");
    }

    void Start()
    {
		_button2.pressSound = "generic_button_tap";
		
		_button2.SetStyle(UIMainButton.Style.Positive);

		// Start does not touch the main button's click handler, so the one Init sets holds whether
		// Init runs before or after Start.
		_closeButton.onClick = Close;
    }


    public void Init(CVAPlacementData cvaPlacement, CVAPlacementData.Trigger trigger, bool isReward)
    {
		// A claim hides the close button, which leaves the main button as the only way to close
		// the dialog.
		_closeButton.gameObject.SetActive(!isReward);
		
		if (isReward)
		{
			_button2.SetText(Strings.GetString("GET IT NOW"));
			_button2.onClick = Close;
		}
		else
		{
			// Ads are preloaded when the offer is shown; pressing the button starts the video for
			// this placement and closes the popup.
			VideoAds.Preload();
			_button2.SetText(Strings.GetString("GET REWARD"));
			_button2.onClick = () =>
			{
				App.Instance.WatchVideo(cvaPlacement);
				Close();
			};
		}

		if (!string.IsNullOrEmpty(cvaPlacement.rewardItem))
		{
			// A missing item, or one that is not a CommonShopItem, leaves the texture empty and
			// skips Give.
			var item = Singleton.shopData.GetShopItem(cvaPlacement.rewardItem) as CommonShopItem;
        
			UIUtil.SetTextureAndResize(_itemTexture, item != null ? item.imageTexture : null, 0.6f);
			
			if (isReward)
			{
		        _title.SetText(Strings.GetString("CLAIM YOUR REWARD"));
				_textLabel.text = Strings.GetString("You had received:");
				_textLabel2.text = string.Empty;
				if (item != null)
				{
					// The item is granted as soon as the dialog is filled, before the player
					// presses anything.
					item.Give();
				}
			}
			else
			{
				_textLabel.text = Strings.GetString("Hey, watch this FREE video and get:");
				_textLabel2.text = Strings.GetString("It'll help you to beat this mission!");
				// The trigger picks the title. A completed mission also drops the second line, and
				// MissionStart or any other value gets the recommendation title.
				switch (trigger)
				{
				case CVAPlacementData.Trigger.MissionCompleted:
					_title.SetText(Strings.GetParticularString("CVA", "MISSION COMPLETE"));
					_textLabel2.text = string.Empty;
					break;
				case CVAPlacementData.Trigger.MissionFailed:
				case CVAPlacementData.Trigger.MissionQuit:
					_title.SetText(Strings.GetParticularString("CVA", "MISSION FAILED"));
					break;
				case CVAPlacementData.Trigger.MissionStart:
				default:
					_title.SetText(Strings.GetParticularString("CVA", "ITEM RECOMMENDED"));
					break;
				}
			}
		}
		else // there is energy reward
		{
			if (isReward)
			{
				_title.SetText(Strings.GetString("CLAIM YOUR REWARD"));
				_textLabel.text = Strings.GetStringFormat("Your had received {0} energy.", cvaPlacement.rewardEnergy);
				_textLabel2.text = string.Empty;
				// The energy is added as soon as the claim dialog is filled.
				Singleton.playerInfo.stats.energy += cvaPlacement.rewardEnergy;
			}
			else
			{
		        _title.SetText(Strings.GetString("INSUFFICIENT ENERGY"));
				_textLabel.text = Strings.GetStringFormat("Hey, watch this FREE video and restore {0} energy.", cvaPlacement.rewardEnergy);
				_textLabel2.text = string.Empty;
			}
			
			UIUtil.SetTextureAndResize(_itemTexture, "IconEnergy", 1.36f);
		}

		_speakerLabel.text = Strings.GetString("Jae Kim");
	}
	
	protected override void OnActivate()
    {
		base.OnActivate();
		
		var notificationEffect = SoundManager.Instance.GetEffect("notification");
		if (notificationEffect != null)
		{
			notificationEffect.Play();
			notificationEffect.Dispose();
		}
	}
}
