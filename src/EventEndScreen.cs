/*
 * Closing screen for a mission event. Init grants the event reward, shows the event logo and a
 * text that depends on whether the reward was real, and attaches a reward plate only for a real
 * reward. While the screen is active the map view is shown with dragging disabled, and Ok returns
 * to the home screen.
 */
using Zenmetor.Localization;
using UnityEngine;

public class EventEndScreen : BaseHomeScreen
{
	[SerializeField]
	private UILabel _title;

	[SerializeField]
	private UILabel _info;

	[SerializeField]
	private UITexture _eventLogo;

	[SerializeField]
	private UIMainButton _okButton;

	public static EventEndScreen Open()
	{
		return NUIWindow.Open<EventEndScreen>();
	}

	protected override bool IsWithHomeOverlay()
	{
		return false;
	}

	private void Awake()
	{
	}

	private void Start()
	{
		_okButton.onClick = delegate
		{
			Singleton.nui.OpenHomeScreen();
		};
		_okButton.SetText(Strings.GetString("Ok"));
	}

	public void Init()
	{
		EventData missionEvent = Singleton.data.missionEvent;
		// Read before Reward() is called; this captured value alone decides the text and whether
		// the plate appears.
		bool isRewardReal = missionEvent.isRewardReal;
		missionEvent.Reward();
		UIUtil.SetTexture(_eventLogo, Singleton.data.missionEvent.logoImageTexture);
		_title.text = Strings.GetString("EVENT IS FINISHED");
		_info.text = ((!isRewardReal) ? Strings.GetString("OCP WAS NOT IMPRESSED WITH YOUR PERFORMANCE. NEXT TIME - TRY HARDER AND DEFEAT EVENT BOSS TO GET SPECIAL REWARD.") : Strings.GetString("OCP WAS IMPRESSED WITH YOUR PERFORMANCE AND HERE IS YOUR REWARD:"));
		if (isRewardReal)
		{
			EventMissionRewardPlate eventMissionRewardPlate = this.AttachElement<EventMissionRewardPlate>(cachedTransform);
			// The plate sits 158 units below this screen's origin.
			Util.SetLocal(eventMissionRewardPlate.cachedTransform, 0f, -158f, 0f);
			MissionReward reward = new MissionReward(missionEvent.rewardValue, missionEvent.rewardCurrency, null);
			eventMissionRewardPlate.Init(reward, true);
		}
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		Home.instance.SwitchView(Home.Views.Map);
		Home.instance.mapView.mapCamera.dragEnabled = false;
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		// Drag is restored only while Home.instance still exists.
		if (null != Home.instance)
		{
			Home.instance.mapView.mapCamera.dragEnabled = true;
		}
	}
}
