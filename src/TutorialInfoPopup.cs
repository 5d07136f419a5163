/*
 * Tutorial dialog with a title, text, up to two buttons and a speaker portrait with a name. Awake
 * finds the child widgets by path, Init fills them for one message, and activation plays a
 * notification sound. Each button that is shown runs the caller's action and then closes the
 * popup.
 */
using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.SoundManager;

public class TutorialInfoPopup : NUIPopup
{
	public static TutorialInfoPopup Open()
	{
		return NUIWindow.Open<TutorialInfoPopup>();
    }
	
	private UIPopupTitle _title;
    private UILabel _textLabel;

	private UIMainButton _button1;
	private UIMainButton _button2;

	private UISprite _speakerTexture;
	private UILabel _speakerLabel;

    void Awake()
    {
		GetComponent(ref _title, "Title");
		GetComponent(ref _textLabel, "TextLabel");
		GetComponent(ref _button1, "Button1");
		GetComponent(ref _button2, "Button2");
		GetComponent(ref _speakerTexture, "SpeakerTexture");
		GetComponent(ref _speakerLabel, "SpeakerInfo/Label");

		_button1.pressSound = "generic_button_tap";
		_button2.pressSound = "generic_button_tap";
    }
	

	public void Init(string title, string text, string buttonText, 
		Tutorial.Speakers speaker, System.Action onClick)
	{
		// The single-button form passes null as the first button's text, so only the second button
		// is shown, with the given text and action.
		Init(title, text, null, buttonText, UIMainButton.Style.Normal, UIMainButton.Style.Normal,
			speaker, null, onClick);
	}

	public void Init(string title, string text, 
		string buttonText1, string buttonText2, 
		UIMainButton.Style buttonStyle1, UIMainButton.Style buttonStyle2,
		Tutorial.Speakers speaker, System.Action onClick1, System.Action onClick2)
	{
		_title.SetText(title);
        _textLabel.text = text;

		// A button is shown only for non-empty text. Its click handler is replaced, not added to,
		// and Close is appended, so the caller's action runs first and a null action still closes
		// the popup.
		_button1.gameObject.SetActive(!string.IsNullOrEmpty(buttonText1));
		if (_button1.gameObject.activeSelf)
		{
			_button1.SetText(buttonText1);
			_button1.SetStyle(buttonStyle1);
			_button1.onClick = onClick1;
			_button1.onClick += delegate { Close(); };
		}
		_button2.gameObject.SetActive(!string.IsNullOrEmpty(buttonText2));
		if (_button2.gameObject.activeSelf)
		{
			_button2.SetText(buttonText2);
			_button2.SetStyle(buttonStyle2);
			_button2.onClick = onClick2;
			_button2.onClick += delegate { Close(); };
		}
		
		// Speakers.Kim picks one portrait and name; any other speaker gets the other pair.
		_speakerTexture.spriteName = speaker == Tutorial.Speakers.Kim ? "TutorialBodyKim" : "TutorialBodyMaddox";
		UIUtil.ResizeToSpriteSize(_speakerTexture, 1.1f);
		_speakerLabel.text = speaker == Tutorial.Speakers.Kim ? Strings.GetString("Jae Kim") : Strings.GetString("Jae Mattox");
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
