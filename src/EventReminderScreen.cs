/*
 * Shows a reminder popup for the mission event and previews the reward of the final event mission.
 * The texts and buttons depend on whether the event is running. Init fills the labels, wires the
 * button callbacks and attaches the reward plate, then calls Update once so the countdown is
 * filled at once. Update refreshes the countdown every frame. OnActivate switches Home to the map
 * view and freezes map dragging, and OnDeactivate turns dragging back on.
 */
using UnityEngine;
using System.Linq;

public class EventReminderScreen : BaseHomeScreen {
	
	[SerializeField]
	private UISprite _icon;
	
	[SerializeField]
	private UITexture _eventLogo;
	
	[SerializeField]
	private UILabel _title;
	
	[SerializeField]
	private UILabel _info;
	
	[SerializeField]
	private UILabel _bottomText;
	
	[SerializeField]
	private UILabel _timerLabel;
	
	[SerializeField]
	private UIMainButton _yesButton;
	
	[SerializeField]
	private UIMainButton _noButton;
	
	public static EventReminderScreen Open() {
		return NUIWindow.Open<EventReminderScreen>();
	}
	
	protected override bool IsWithHomeOverlay() { return false; }

	void Start () {
	}
		
	public void Init() {
		UIUtil.SetTexture(_eventLogo, Singleton.data.missionEvent.logoImageTexture);
		// The fallback icon is visible only when SetTexture left the logo without a texture.
		UIUtil.SetActive(_icon, _eventLogo.mainTexture == null);
		var allMissions = from p in Singleton.data.missions
			where p.Value.IsEvent()
			select p.Value;
		
		// The final event mission is the last match in the enumeration order of
		// Singleton.data.missions, and Last() throws InvalidOperationException when no mission is
		// an event.
		MissionData finalMissionData = allMissions.Last();
		
		bool running = Singleton.data.missionEvent.IsRunning();
		if (running) {
			_title.text = "Event is now live!".Loc();
			_bottomText.text = "Continue?".Loc();
			_info.text = "COMPLETE ALL MISSIONS TO RECEIVE SPECIAL REWARD!".Loc();
			
			_yesButton.gameObject.SetActive(true);
			_noButton.gameObject.SetActive(true);
			_yesButton.SetText("YES".Loc());
			_noButton.SetText("NO".Loc());
			
			// The lambda captures finalMissionData, so Yes opens the missions screen on that
			// mission's class.
			_yesButton.onClick = () => {
				Singleton.nui.OpenMissionsScreen(finalMissionData.missionClass);
			};
			
			_noButton.onClick = () => {
				Singleton.nui.OpenHomeScreen();
			};
		} else {
			_title.text = "Upcoming event!".Loc();
			_bottomText.text = string.Empty;
			_info.text = "DON'T MISS NEXT EVENT! NEW LOCATIONS, ITEMS AND ENEMIES!".Loc();
			
			_yesButton.gameObject.SetActive(true);
			// Before the event starts there is a single Ok button, so No is hidden.
			_noButton.gameObject.SetActive(false);
			_yesButton.SetText("Ok".Loc());
			
			_yesButton.onClick = () => {
				Singleton.nui.OpenHomeScreen();
			};
		}
		
		var plate = AttachElement<EventMissionRewardPlate>(this.cachedTransform);
		plate.cachedTransform.SetLocal(-300, -130, 0);		
		// The preview shows the reward as if the final mission were finished with Success on Easy
		// difficulty.
		var missionReward = new MissionReward(Mission.ExitReason.Success, finalMissionData, Mission.Difficulty.Easy);
		plate.Init(missionReward, true);
		
		// Calling Update here fills the timer before the first frame renders.
		Update();
	}

	protected override void OnActivate() {
		base.OnActivate();
		Home.instance.SwitchView(Home.Views.Map);
		Home.instance.mapView.mapCamera.dragEnabled = false;
	}
	
	protected override void OnDeactivate() {
		base.OnDeactivate();
		if (Home.instance != null) {
			Home.instance.mapView.mapCamera.dragEnabled = true;
		}
	}
	
	void Update()
	{
		EventData eventData = Singleton.data.missionEvent;
		// A running event counts down to its end, and an upcoming one counts down to its start.
		System.TimeSpan ts = eventData.IsRunning() ? eventData.timeLeft : eventData.timeTillStart;
		_timerLabel.text = ts.ToRBCStyleString() + " " + "LEFT".Loc();
	}
}
