/*
 * Screen without the home overlay that starts a DLC download for the given data in Init and polls
 * the download state every frame in Update. It shows megabytes, a network error or a retry notice,
 * and fills a progress bar. While it is active, map dragging is off and pressing the map opens the
 * missions screen; deactivation undoes both.
 */
using Zenmetor.Localization;
using UnityEngine;

public class DLCDownloadScreen : BaseHomeScreen
{
	[SerializeField]
	private UISprite _icon;

	[SerializeField]
	private UITexture _eventLogo;

	[SerializeField]
	private UILabel _info;

	[SerializeField]
	private UILabel _progress;

	[SerializeField]
	private UIDotsProgressBar _progressBar;

	[SerializeField]
	private UILabel _status;

	[SerializeField]
	private UILabel _title;

	[SerializeField]
	private UIMainButton _continueButton;

	[SerializeField]
	private UIMainButton _cancelButton;

	private BaseDataWithDLC _data;

	private HomeBottomMenu _bottomMenu;

	/// <summary>
	/// Set once the data is no longer DLC-locked, which stops Update from refreshing the view again
	/// after completion.
	/// </summary>
	private bool _downloaded;

	public static DLCDownloadScreen Open()
	{
		return NUIWindow.Open<DLCDownloadScreen>();
	}

	protected override bool IsWithHomeOverlay()
	{
		return false;
	}

	private void Start()
	{
	}

	public void Init(BaseDataWithDLC data)
	{
		_data = data;
		UIUtil.SetTexture(_eventLogo, Singleton.data.missionEvent.logoImageTexture);
		UIUtil.SetActive(_icon, _eventLogo.mainTexture == null);
		_downloaded = !_data.IsLockedByDLC();
		if (!_downloaded)
		{
			_data.DownloadDLC();
		}
		RefreshView();
	}

	private void RefreshView()
	{
		_progress.text = Strings.GetString(string.Empty);
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		Home.instance.mapView.mapCamera.dragEnabled = false;
		Home.instance.mapView.mapCamera.onPress += OnMapPress;
		_bottomMenu = this.AttachElement<HomeBottomMenu>(cachedTransform);
		// Places the attached bottom menu half a screen height below the screen's origin.
		Util.SetLocal(_bottomMenu.cachedTransform, 0f, (0f - UIUtil.ScreenHeight()) / 2f, 0f);
		_bottomMenu.PlayAppear(false);
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		if (null != Home.instance)
		{
			Home.instance.mapView.mapCamera.dragEnabled = true;
			Home.instance.mapView.mapCamera.onPress -= OnMapPress;
		}
	}

	private void OnMapPress(bool isPressed)
	{
		if (isPressed)
		{
			Singleton.nui.OpenMissionsScreen();
		}
	}

	private void Update()
	{
		float total = 0f;
		float down = 0f;
		DLCHandler.PacksState dLCPacksState = _data.GetDLCPacksState(out total, out down);
		// The branches are checked in order: completion first, then the offline message, then live
		// progress, then a throttled retry while nothing has started.
		if (dLCPacksState == DLCHandler.PacksState.Downloaded && !_downloaded)
		{
			_downloaded = true;
			RefreshView();
		}
		else if (App.Instance.GetNetworkReachability() == NetworkReachability.NotReachable)
		{
			_progress.text = Strings.GetString("No network connection.");
		}
		else if (dLCPacksState == DLCHandler.PacksState.InProgress && down > 0f)
		{
			_progress.text = Strings.GetStringFormat("{0:0.0} mb of {1:0} mb", Mathf.Max(down, 0f), Mathf.Max(total, 0f));
		}
		else if (dLCPacksState == DLCHandler.PacksState.NotDownloaded && Util.DoRarely(this, "restart_download", 1f))
		{
			_progress.text = Strings.GetString("Trying to start download...");
			_data.DownloadDLC();
		}
		// For example, down 12.3 and total 50 give 0.246; a zero total leaves the bar at 0.
		_progressBar.progressValue = ((total > 0f) ? Mathf.Clamp01(down / total) : 0f);
	}
}
