/*
 * Settings panel with sliders for sound, music and sensitivity and a notifications toggle, plus
 * resume and optional quit buttons in a game scene. Sliders write through to the settings as they
 * move. Each time the panel closes it runs the _onSave chain, which resumes paused sound in a game
 * scene, applies each control's final value again and then calls Save.
 */
using System;
using UnityEngine;
using Zenmetor;
using Zenmetor.Localization;
using Zenmetor.SoundManager;

public class SettingsContainer : PausePopupContainer
{
    private const float textPosX = -15;
    private UIMainButton _acceptButton;
    private UIMainButton _cancelButton;

    private UIGridLayout _elementsLayout;
    private int _settingsCount;

    private Action _onActivate = () => {};
    /// <summary>
    /// Actions are appended as the controls are built, so they run in creation order, and Save is
    /// appended last, after every value it must persist.
    /// </summary>
    private Action _onSave = () => {};
    private Action _onCancel = () => {};
    
    public override void Init(PausePopup parentWindow, float width, float height)
    {
		bool isGameScene = Loader.IsGameScene();
		bool isInTutorial = Tutorial.IsRunning();
		// Quit is offered only outside the tutorial and, when a mission scene exists, only if that
		// mission allows quitting.
		bool showQuit = !isInTutorial && !(Scene.Exists() && !Scene.Mission.canQuit);
		if (isGameScene)
		{
		    if (showQuit)
		    {
				var quitButton = AttachPrefab<UIMainButton>("MainButton");
				SetZOrder(quitButton, -1);
				Util.SetLocal(quitButton.cachedTransform, -200, -height / 2 + 75, -5);
				quitButton.SetText(Strings.GetString("QUIT\nMISSION"));
				quitButton.SetStyle(UIMainButton.Style.Negative);
				quitButton.FitSizeToText();
				// Presses on this button also feed the pause window's corner gesture.
				quitButton.onPress = parentWindow.OnMagicButtonPress;
				quitButton.onClick = () =>
				{
					var infoPopup = InfoPopup.Open();
					infoPopup.Init(Strings.GetString("Quit Mission?"), Strings.GetString("Are you sure you want to quit mission? (All progress will be lost)."));
					infoPopup.AddButton(Strings.GetString("YES"), UIMainButton.Style.Negative, () =>
		            {
						parentWindow.Close();
						Scene.Mission.QuitMission();
					});
					infoPopup.AddButton(Strings.GetString("NO"), UIMainButton.Style.Positive);
				};
			}
			
			var resumeButton = AttachPrefab<UIMainButton>("MainButton");
			SetZOrder(resumeButton, -1);
			// Resume sits at x 200 beside Quit, or in the center when Quit is hidden.
			Util.SetLocal(resumeButton.cachedTransform, showQuit ? 200 : 0, -height / 2 + 75, -5);
			resumeButton.SetText(Strings.GetString("RESUME"));
			resumeButton.SetStyle(UIMainButton.Style.Positive);
			resumeButton.FitSizeToText();
			resumeButton.onClick = () => { parentWindow.Close(); };
			// Sound is paused as soon as the settings open in a game scene and resumed as they close,
			// by Resume, Quit or the back key alike.
			SoundManager.Instance.PauseSoundSystem(0.2f, Zenmetor.SoundManager.AudioType.accept);
			_onSave += () => { SoundManager.Instance.ResumeSoundSystem(0.2f, Zenmetor.SoundManager.AudioType.accept); };
		}
		
        _elementsLayout = AttachElement<UIGridLayout>();
        // In a game scene the list loses 250 of height and moves up 100 to make room for the
        // buttons below.
        _elementsLayout.Height = height - (isGameScene ? 250 : 0);
		Util.SetLocal(_elementsLayout.cachedTransform, 0, isGameScene ? 100 : 0, 0);
		SetZOrder(_elementsLayout, -1);

        var colors = Singleton.nui.colors;

		// Volume sliders show the stored value raised to 0.4 and store the slider value raised to
		// 2.5, so the two are inverses: a stored 0.5 shows as about 0.76, and a slider at 0.5
		// stores about 0.18, which leaves more slider travel for low volumes.
		Func<float> getSFXVolume = () => Mathf.Pow(Singleton.settings.SoundVolume, 0.4f);
		Func<float, float> setSFXVolume = val =>
		{
			Singleton.settings.SoundVolume = Mathf.Pow(val, 1 / 0.4f);
			return val;
		};
		Func<float> getMusicVolume = () => Mathf.Pow(Singleton.settings.MusicVolume, 0.4f);
		Func<float, float> setMusicVolume = val =>
		{
			Singleton.settings.MusicVolume = Mathf.Pow(val, 1 / 0.4f);
			return val;
		};
		AddSlider(Strings.GetString("Sound"), getSFXVolume, setSFXVolume, colors.settingSound, "generic_button_tap");
		AddSlider(Strings.GetString("Music"), getMusicVolume, setMusicVolume, colors.settingMusic);

		// Sensitivity is shown halved: a slider at 0.5 stores 1.0.
		AddSlider(Strings.GetString("Sensitivity"),
			() => Singleton.settings.Sensitivity / 2,
			val =>
			{
				Singleton.settings.Sensitivity = val * 2;
				return val;
			},
			colors.settingSensitivity);
		
		AddToggle(Strings.GetString("Notifications"),
		    () => Singleton.settings.Notifications,
		    val => Singleton.settings.Notifications = val);

		_onSave += () => { Singleton.settings.Save(); };
	}
	
    protected override void OnDeactivate()
    {
		base.OnDeactivate();
		// Runs on every deactivation, so closing the window by any route keeps the current control
		// values.
		_onSave();
	}

    void AddSlider(string title, Func<float> valueGetter, Func<float, float> valueSetter, Color c)
    {
        AddSlider(title, valueGetter, valueSetter, c, string.Empty);
    }

    void AddSlider(string title, Func<float> valueGetter, Func<float, float> valueSetter, Color c, string soundName)
    {
        var container = new GameObject("setting" + _settingsCount).transform;
        SetZOrder(container, -1);

        var label = AttachLabel(29, 0, container);
        label.pivot = UIWidget.Pivot.Right;
        label.transform.localPosition = new Vector3(textPosX, 0, -1);
        label.text = title;
        
        // Read before the slider exists, so the slider starts at the stored setting.
        var currentValue = valueGetter();
		var slider = AttachPrefab<UISimpleSlider>("SettingSlider", container);
        slider.SetColor(c);
        slider.transform.localPosition = new Vector3(50, 0, 0);
        // Each move is applied at once, so a volume change takes effect while dragging.
        slider.onValueChanged = val => { valueSetter(val); };
        slider.progressValue = currentValue;
		slider.SetEndSmoothedSoundName(soundName);

        // _settingsCount gives each row its own grid row and container name.
        _elementsLayout.AddItem(container, 0, _settingsCount++);

        // On close, the slider's last value is applied again.
        _onSave += () => { valueSetter(slider.progressValue); };
		_onCancel += () => { valueSetter(currentValue); };
    }

    void AddToggle(string title, Func<bool> valueGetter, Action<bool> valueSetter)
    {
        var container = new GameObject("setting" + _settingsCount).transform;
        SetZOrder(container, -1);

        var label = AttachLabel(29, 0, container);
        label.pivot = UIWidget.Pivot.Right;
        label.transform.localPosition = new Vector3(textPosX, 0, -1);
        label.text = title;

        var toggle = AttachPrefab<UISettingsToggle>("SettingToggle", container);
        Util.SetLocalX(toggle.transform, 200);
        toggle.toggle = valueGetter();

        _elementsLayout.AddItem(container, 0, _settingsCount++);

        _onActivate += () => { toggle.toggle = valueGetter(); };
        // Writes only when the toggle differs from the stored value.
        _onSave += () => { if (toggle.toggle != valueGetter()) valueSetter(toggle.toggle); };
		_onCancel += () => { valueSetter(valueGetter()); };
    }
}
