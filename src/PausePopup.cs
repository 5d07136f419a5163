/*
 * Pause and options window: in a menu scene it builds a larger window with a column of menu
 * entries on the left and a close button, while in a game scene it has no entries and no close
 * button. Each entry either swaps the content panel on the right or runs an action.
 * SelectContainer removes the current panel, attaches the new one, sizes it from the background
 * and highlights the matching entry by name. Releases near the bottom-right screen corner count
 * toward opening a hidden diagnostics panel.
 */
using UnityEngine;
using Zenmetor;
using Zenmetor.Localization;
using Zenmetor.SoundManager;

public class PausePopup : BasePopup
{
	public static PausePopup Open()
	{
		return NUIWindow.Open<PausePopup>();
	}
	
    private UIGridLayout _menuGrid;
    private UIPopupTitle _selected;
    private PausePopupContainer _currentContainer = null;
	/// <summary>
	/// Counter of qualifying releases for OnMagicButtonPress; nothing here ever lowers it.
	/// </summary>
	private int magic;
	
	protected override void OnActivate()
	{
		base.OnActivate();
		
		bool isMenuScene = !Loader.IsGameScene();
		UIUtil.SetSize(_background, isMenuScene ? 1500 : 1000, isMenuScene ? 1000 : 900);

		_menuGrid = AttachElement<UIGridLayout>();
		_menuGrid.Height = UIUtil.GetHeight(_background);
		Util.SetLocalZ(_menuGrid.cachedTransform, -10);
		LayoutAbsolute(_menuGrid, UIAnchorCustom.Side.Left, 65, 0, _background);
		
		closeButtonEnabled = isMenuScene;
		if (isMenuScene)
		{
			AddMenuItem<SettingsContainer>(Strings.GetString("SETTINGS"));
			if (Singleton.data.mgmCodes.enabled)
			{
				AddMenuItem("mgmCode", Strings.GetString("ENTER THE CODE"),
					() => { Singleton.nui.ShowMGMCodePopup(); });
			}
			AddMenuItem<AboutContainer>(Strings.GetString("ABOUT"));
			AddMenuItem<CreditsContainer>(Strings.GetString("CREDITS"));
			AddMenuItem<HelpContainer>(Strings.GetString("HELP"));
			AddMenuItem("privacy", Strings.GetString("PRIVACY/TERMS"),
				() => { Application.OpenURL("http://publisher.example/legal"); });
			if (!AJavaTools.Properties.IsBuildTStore())
			{
				var moreGames = AddMenuItem("moregames", Strings.GetString("MORE GAMES"), Color.green,
					() => { App.Instance.GetMoreGames(); });
				// Shown at full alpha from the start, unlike the other entries, and SelectMenuItem
				// never dims it because its id is never the selected one.
				ToggleMenuItem(moreGames, true);
			}
		}
		
		// The settings panel opens in both scene types; in a game scene it is the only content.
		SelectContainer<SettingsContainer>();
		// Unsubscribed again in OnDeactivate so that reopening the window does not stack handlers.
		_closeButton.onPress += OnMagicButtonPress;
	}
	
    protected override void OnDeactivate()
    {
		base.OnDeactivate();
		_closeButton.onPress -= OnMagicButtonPress;
	}

    private void SelectContainer<T>() where T : PausePopupContainer
	{
        if (_currentContainer != null)
        {
            _currentContainer.Remove();
        }

        // In a menu scene the panel is shifted 200 right to clear the menu column and narrowed by
        // the same amount: a 1500 by 1000 background gives a 930 by 900 panel, while a game
        // scene's 1000 by 900 gives 630 by 800.
        float x = Loader.IsGameScene() ? 0 : 200;
        _currentContainer = (PausePopupContainer)AttachElement<T>();
        Util.SetLocalX(_currentContainer.cachedTransform, x);
        _currentContainer.Init(this, UIUtil.GetWidth(_background) - x - 370, UIUtil.GetHeight(_background) - 100);

        // The type's name is the id that AddMenuItem<T> gave the entry, so this finds it; in a
        // game scene no entry exists and nothing is highlighted.
        SelectMenuItem(typeof(T).ToString());
	}

    private void AddMenuItem<T>(string title) where T : PausePopupContainer
    {
        AddMenuItem(typeof(T).ToString(), title, () => SelectContainer<T>());
    }
    
    private UIPopupTitle AddMenuItem(string id, string title, System.Action onClick)
    {
        return AddMenuItem(id, title, Color.white, onClick);
    }
    
    private UIPopupTitle AddMenuItem(string id, string title, Color color, System.Action onClick)
    {
        var item = AttachElement<UIPopupTitle>("PopupTitle");
        item.name = id;
        
        UIUtil.SetFontSize(item.label, 29);
        item.label.text = title;
        // Color.clear means keep the label's own color.
        if (color != Color.clear)
        {
            item.label.color = color;
        }
        item.AddTempComponent<BoxCollider>();
        var button = item.AddTempComponent<UIBaseButton>();
        button.boxCollider.size = new Vector3(435, 180, 0);
        button.onClick = onClick;

        // Entries start dimmed at half alpha; selection raises one to full alpha.
        ToggleMenuItem(item, false);

        // The wrapper named Container is what the path "Container/" + id in SelectMenuItem relies
        // on.
        var container = new GameObject("Container");
        Util.AddChildAndReset(container.transform, item.cachedTransform);
        // Shifts the entry right by half of the label's rendered width.
        Util.SetLocalX(item.cachedTransform, (item.label.relativeSize.x * UIUtil.GetWidth(item.label)) / 2);
        _menuGrid.AddItemInCol(container, 0);
        return item;
	}

    protected void SelectMenuItem(string id)
    {
        ToggleMenuItem(_selected, false);

        _selected = null;
        var gameObject = Util.FindChild(_menuGrid, "Container/" + id);
        if (gameObject != null)
        {
            _selected = gameObject.GetComponent<UIPopupTitle>();
        }

        ToggleMenuItem(_selected, true);
    }

    private void ToggleMenuItem(UIPopupTitle item, bool on)
    {
        if (item != null)
        {
            item.label.alpha = on ? 1 : 0.5f;
            item.line.alpha = on ? 1 : 0.5f;
        }
    }
    
    public void OnMagicButtonPress(bool isPressed)
    {
        if (!isPressed)
        {
            // The touch is converted to viewport space, where (1, 0) is the bottom-right corner; a
            // release within 0.1 of it bumps the counter.
            var dist = UICamera.currentCamera.ScreenToViewportPoint(UICamera.currentTouch.pos);
            if (Vector3.Distance(dist, new Vector3(1, 0, dist.z)) < 0.1f)
            {
                magic++;
            }
            // From the second counted release on, every release, wherever it lands, opens the
            // hidden panel.
            if (magic > 1)
            {
		        SelectContainer<SecretContainer>();
            }
        }
    }    
}
