/*
 * Shows the player's place in the chain of event missions before a mission starts. There is a
 * caption with the mission number over the total, a horizontal strip of per-mission reward items
 * cloned from a hidden template, and the final reward plate. Awake captures the child widgets and
 * wraps the template. Init builds the items, and Update then reads them each frame to slide the
 * strip and refresh the timer. In first-time mode the strip starts shifted left and slides right.
 * Otherwise it slides left toward the current mission. A press near the bottom of the map starts
 * the mission once, and OnDeactivate destroys the clones and the plate.
 */
using UnityEngine;
using System.Linq;
using Zenmetor.SoundManager;

public class EventScreen : BaseHomeScreen
{
	public static EventScreen Open() {
		return NUIWindow.Open<EventScreen>();
	}
	
	protected override bool IsWithHomeOverlay() { return false; }
	
	private MissionData _mission;
	private bool _beforeMission;
	/// <summary>
	/// Set by the first press that qualifies, so the mission launches once per activation.
	/// OnActivate clears it.
	/// </summary>
	private bool _wasPressed;
	private HomeBottomMenu _bottomMenu;
	private UILabel _caption;
	private UILabel _timerLabel;
	private Transform _center;
	private BoxCollider _dragInput;
	
	private void Awake()
	{
		GetComponent(ref _caption, "Center/Caption");
		GetComponent(ref _timerLabel, "Center/Timer/TimeLabel");
		GetComponent(ref _center, "Center");
		GetComponent(ref _dragInput, "Center/Items/List/Input");
		
		Transform itemTemplate = null;
		GetComponent(ref itemTemplate, "Center/Items/List/Tree/MissionRewardTemplate");
		// Wrapping the template deactivates it, and every clone made from it is activated.
		_missionRewardItemTemplate = new MissionRewardItem(itemTemplate.gameObject);
	}
	
	private EventMissionRewardPlate _finalMissionRewardPlate;
	private MissionRewardItem _missionRewardItemTemplate;
	private MissionRewardItem[] _missionRewardItems;
	
	public void Init(MissionData mission, bool beforeMission)
	{
		_mission = mission;
		_beforeMission = beforeMission;
		
		if (_beforeMission)
		{
			// Before a mission, the home overlay is opened and its close animation is played
			// straight away.
			_homeOverlay = HomeOverlay.Open();
			_homeOverlay.PlayCloseAnimation();
		}
		
		var allMissions = from p in Singleton.data.missions
			where p.Value.IsEvent()
			select p.Value;
		MissionData finalMissionData = allMissions.Last();
		
		string numberFormat = Zenmetor.Localization.Strings.GetString("Mission: Iran Event {0}/{1}");
		// The format gets the mission number and the event mission count, so mission 3 of 5 fills
		// {0}/{1} as 3/5.
		_caption.text = string.Format(numberFormat, _mission.n, allMissions.Count());
		
		if (finalMissionData != null)
		{
			MissionReward missionReward = new MissionReward(Mission.ExitReason.Success, finalMissionData, Mission.Difficulty.Easy);
			_finalMissionRewardPlate = EventMissionRewardPlate.Create();
			Util.SetParentAndReset(_finalMissionRewardPlate.cachedTransform, _center);
			Util.SetLocal(_finalMissionRewardPlate.cachedTransform, 175, -250, 0);
			_finalMissionRewardPlate.Init(missionReward, true);
		}
		
		// allMissions is a deferred LINQ query, so each Count() and the foreach enumerate
		// Singleton.data.missions again.
		_missionRewardItems = new MissionRewardItem[allMissions.Count()];
		
		int finalCount = 0;
		foreach (MissionData md in allMissions)
		{
			MissionReward missionReward = new MissionReward(Mission.ExitReason.Success, md, Mission.Difficulty.Easy);
			_missionRewardItems[finalCount] = new MissionRewardItem(_missionRewardItemTemplate);
			// Mission numbers are 1-based and indices are 0-based. With _mission.n = 3, items 0
			// and 1 are completed, item 2 is current, and only the item at count-1 is last.
			_missionRewardItems[finalCount].Init(finalCount, missionReward, (finalCount + 1) < _mission.n, (finalCount + 1) == _mission.n, (finalCount + 1) == allMissions.Count());
			finalCount++;
		}
		
		_firstTimeMode = _mission.n == 1;
		if (_firstTimeMode)
		{
			// templateX mirrors the template's world x. Shifting every item left by x1 puts the
			// last item on that mirror. For example, a template at -2 gives a mirror at 2, and a
			// last item at 10 gives x1 = 8. Update later slides the strip back right.
			var last = _missionRewardItems[_missionRewardItems.Length - 1];
			var templateX = -_missionRewardItemTemplate.gameObject.transform.position.x; 
					
			float x1 = last.gameObject.transform.position.x - templateX;
			
			foreach (var item in _missionRewardItems)
				item.gameObject.transform.position += new Vector3(-x1, 0, 0);
		}
		
		CorrectDragInput();
	}
	
	/// <summary>
	/// Centres the drag collider on the mean world x of all items, keeping its y and z, so dragging
	/// anywhere along the strip hits it.
	/// </summary>
	void CorrectDragInput()
	{
		Vector3 inputPos = _dragInput.transform.position;
		inputPos.x = 0;
		foreach (MissionRewardItem item in _missionRewardItems)
			inputPos.x += item.gameObject.transform.position.x;
		inputPos.x /= _missionRewardItems.Length;
		_dragInput.transform.position = inputPos;
	}
	
	protected override void OnActivate()
	{
		base.OnActivate();
		_wasPressed = false;
		
		// Map presses go to OnMapPress instead of dragging the map, and OnDeactivate must remove
		// this handler again.
		Home.instance.mapView.mapCamera.dragEnabled = false;
	    Home.instance.mapView.mapCamera.onPress += OnMapPress;
		
		_bottomMenu = AttachElement<HomeBottomMenu>(cachedTransform);
		// The bottom menu is placed at the lower screen edge, half the screen height below the
		// centre.
		Util.SetLocal(_bottomMenu.cachedTransform, 0, -UIUtil.ScreenHeight() / 2, 0);
		_bottomMenu.PlayAppear(false);
	}
	
	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		
		// When Home is already gone, there is no camera to restore or unsubscribe from.
		if (Home.instance != null) {
			Home.instance.mapView.mapCamera.dragEnabled = true;
	        Home.instance.mapView.mapCamera.onPress -= OnMapPress;
		}
		
		// The plate and the items are destroyed here, so Init must run again before the screen is
		// shown once more.
		_finalMissionRewardPlate.Remove();
		_finalMissionRewardPlate = null;
		
		foreach (var item in _missionRewardItems)
			item.Destroy();
		_missionRewardItems = null;
	}
	
    void OnMapPress(bool isPressed)
    {
		if (isPressed)	
		{
	        UICamera.MouseOrTouch touch = UICamera.currentTouch;
	
	        float height = UICamera.currentCamera.pixelHeight;
	        float y = touch.pos.y;
			
			// NGUI touch positions are in pixels from the bottom. With a 1080-pixel camera, only
			// presses at y <= 216 start the mission.
			if (!_wasPressed && y <= (height * 0.2f))
			{
			    _wasPressed = true;
				
				var effect = SoundManager.Instance.GetEffect("mission_complete_hotglow");
				if (effect != null)
				{
					effect.Play();
					effect.Dispose();
				}
				Singleton.game.GoToGameLevel(_mission);
			}
		}
	}
	
	private bool _firstTimeMode;
	
	void Update()
	{
		var ts = Singleton.data.missionEvent.timeLeft;
		_timerLabel.text = ts.ToRBCStyleString() + " " + "left!".Loc();
		
		if (_firstTimeMode)
		{
			// dx is how far the first item still sits left of the template.
			float dx = _missionRewardItemTemplate.gameObject.transform.position.x - _missionRewardItems[0].gameObject.transform.position.x;
			if (dx > float.Epsilon)
			{
				// Each frame the step is sqrt(dx)*deltaTime, capped at dx so it never overshoots.
				// For example, dx = 4 with deltaTime = 0.5 moves 1, and dx = 0.25 moves the full
				// 0.25.
				float dx2 = Mathf.Sqrt(dx);
				float dx3 = dx2 * Time.deltaTime < dx ? dx2 * Time.deltaTime : dx;
				foreach (var item in _missionRewardItems)
					item.gameObject.transform.position += new Vector3(dx3, 0, 0);
				
				CorrectDragInput();
			}
		}
		else
		{
			var last = _missionRewardItems[_missionRewardItems.Length - 1];
			MissionRewardItem current = null;
			// The current item is the one Init flagged with current == true.
			foreach (var item in _missionRewardItems)
			{
				if (item.isCurrent)
				{
					current = item;
					break;
				}
			}
			
			var templateX = -_missionRewardItemTemplate.gameObject.transform.position.x; 
			
			float x0 = current.gameObject.transform.position.x;
			
			float x1 = last.gameObject.transform.position.x - templateX;
			
			// The leftward slide stops at the smaller of two distances: the current item's x
			// reaching 0, or the last item reaching the template mirror. For example, x0 = 6 and
			// x1 = 3 give dx = 3.
			float dx = x0 < x1 ? x0 : x1;
			if (dx > float.Epsilon)
			{
				float dx2 = Mathf.Sqrt(dx);
				float dx3 = dx2 * Time.deltaTime < dx ? dx2 * Time.deltaTime : dx;
				
				foreach (var item in _missionRewardItems)
					item.gameObject.transform.position += new Vector3(-dx3, 0, 0);
				
				CorrectDragInput();
			}
		}
	}
	
	/// <summary>
	/// Wraps one strip entry. One constructor hides the scene template. The other clones that
	/// template under the same parent with its local position, rotation and scale, then shows the
	/// clone.
	/// </summary>
	private class MissionRewardItem
	{
		private GameObject _gameObject;
		private UISprite _checkPoint;
		private UISprite[] _points;
		private UISprite _arrow;
		private UILabel _missionLabel;
		private EventMissionRewardPlate _plate;
		private bool _isCurrent;
		
		public MissionRewardItem(GameObject obj)
		{
			_gameObject = obj;
			CaptureUIElements();
			_gameObject.SetActive(false);
		}
		
		public MissionRewardItem(MissionRewardItem template)
		{
			_gameObject = Object.Instantiate(template._gameObject) as GameObject;
			Util.SetParent(_gameObject.transform, template._gameObject.transform.parent);
			_gameObject.transform.localPosition = template._gameObject.transform.localPosition;
			_gameObject.transform.localRotation = template._gameObject.transform.localRotation;
			_gameObject.transform.localScale = template._gameObject.transform.localScale;
			CaptureUIElements();
			_gameObject.SetActive(true);
		}
		
		private void CaptureUIElements()
		{
			Util.GetComponent(_gameObject.transform, ref _checkPoint, "CheckPoint");
			// The three connector points are hidden on the last item.
			_points = new UISprite[3];
			Util.GetComponent(_gameObject.transform, ref _points[0], "Point0");
			Util.GetComponent(_gameObject.transform, ref _points[1], "Point1");
			Util.GetComponent(_gameObject.transform, ref _points[2], "Point2");
			Util.GetComponent(_gameObject.transform, ref _arrow, "Arrow");
			Util.GetComponent(_gameObject.transform, ref _missionLabel, "MissionLabel");
		}
		
		public void Init(int index, MissionReward missionReward, bool completed, bool current, bool last)
		{
			_plate = EventMissionRewardPlate.Create();
			// Each item owns a reward plate parented under it, and Destroy removes that plate.
			Util.SetParentAndReset(_plate.cachedTransform, gameObject.transform);
			_plate.Init(missionReward, false);
			
			// The checkpoint shows only for completed missions, and the arrow and the mission
			// label show only for the current one.
			if (!completed)
				_checkPoint.gameObject.SetActive(false);
			
			_isCurrent = current;
			if (current)
			{
				_missionLabel.text = "Mission".Loc() + " " + (index + 1).ToString();
			}
			else
			{
				_arrow.gameObject.SetActive(false);
				_missionLabel.gameObject.SetActive(false);
			}
			
			if (last)
				foreach (var p in _points)
					p.gameObject.SetActive(false);
			
			// Item i ends up 512 local units right of the template per index, so item 2 sits 1024
			// to its right.
			_gameObject.transform.localPosition = _gameObject.transform.localPosition + Vector3.right * 512 * index;
		}
		
		public void Destroy()
		{
			_plate.Remove();
			Object.Destroy(_gameObject);
			_gameObject = null;
			_checkPoint = null;
			_points = null;
		}
		
		public bool isCurrent { get { return _isCurrent; } }
		public GameObject gameObject { get { return _gameObject; } }
	}
}
