/*
 * Plays a boss introduction: a blinking title over a shuffling portrait grid, then a backdrop that
 * grows into a poster with the boss's name, portrait and generated details. The prefab's original
 * heights, title offset, colour and selector position are captured once, and OnActivate restores
 * them so a reused window starts in its identifying layout. Init fills in the poster data and
 * starts the Animate coroutine, which runs three timed phases: 1.5 s identifying, 0.33 s
 * unrolling, then 5 s of blinking on the finished poster.
 */
using System.Collections;
using UnityEngine;
using Zenmetor.Localization;

// Campaign specific popup that displays something similar to a "wanted" poster.
//
// Calls in sequence are:
// Open
// Init
// Coroutine Animate which runs somewhat independently but relies on some values from Init / Open.
public class BossCutscenePopup : NUIWindow 
{
	public enum BossType
	{
		Human,
		Robot,
		Drone,
		Chicken
	};
	
	// These sprites, although named generically (Titlelabel, Portrait, etc.) actually refer to specific placed objects instantiated from the 
	// BossCutscenePopup prefab.
	UIAnchorCustom _titleAnchor;
	UILabel _titleLabel;
	UISpriteCustom _titleLine;
	UILabel _nameLabel;
	UILabel _textLabel;
	UISprite _line;
	UITexture _portrait;
	UISpriteCustom _portraitBG;
	UISpriteCustom _background;
	UISpriteCustom _upperBackground;
	UISpriteCustom _upperSelector;
	UITexture _upperPortraitList;

	// These fields are used for restoring initial geometry of the UI. 
	// There have been cases when geometry of UI objects were messed up because UI prefab object was chantged itself.
	bool _initialPropertiesWasCaptured = false;
	/// <summary>
	/// Captured values serve as the start heights for the unroll and the starting point of each
	/// selector jump.
	/// </summary>
	float _initialBackgroundHeight = 0f;
	float _initialUpperBackgroundHeight = 0f;
	Vector2 _initialTitleAnchorOffset = Vector2.zero;
	Vector3 _initialSelectorPosition = Vector3.zero; 
	Color _initialTitleColor;

	public BossCutscenePopup() : base() 
	{
	}
	
	public static BossCutscenePopup Open() 
	{
		return NUIWindow.Open<BossCutscenePopup>();
	}

	void Awake() 
	{
		GetComponent<UIAnchorCustom>(ref _titleAnchor, "Title");
		GetComponent<UILabel>(ref _titleLabel, "Title/Label");
		GetComponent<UISpriteCustom>(ref _titleLine, "Title/Line");
		GetComponent<UILabel>(ref _nameLabel, "NameLabel");
		GetComponent<UILabel>(ref _textLabel, "TextLabel");
		GetComponent<UISprite>(ref _line, "Line");
		GetComponent<UITexture>(ref _portrait, "Portrait");
		GetComponent<UISpriteCustom>(ref _portraitBG, "PortraitBG");
		GetComponent<UISpriteCustom>(ref _background, "Back");
		GetComponent<UISpriteCustom>(ref _upperBackground, "UpperBack");
		GetComponent<UITexture>(ref _upperPortraitList, "UpperPortraitList");
		GetComponent<UISpriteCustom>(ref _upperSelector, "UpperSelector");

		// Capture initial sprite properties
		CaptureInitialProperties();
	}

	// Capture initial sprite properties if are not captured (only one time)
	void CaptureInitialProperties() {
		// The flag keeps the values from the first capture, so later calls from OnActivate cannot
		// record heights already changed by an earlier unroll.
		if (!_initialPropertiesWasCaptured) {
			_initialPropertiesWasCaptured = true;
			_initialBackgroundHeight = UIUtil.GetHeight(_background);
			_initialUpperBackgroundHeight = UIUtil.GetHeight(_upperBackground);
			_initialTitleAnchorOffset = _titleAnchor.offset;
			_initialTitleColor = _titleLabel.color;
			_initialSelectorPosition = _upperSelector.transform.localPosition;
		}
	}

	// Restore initial sprite properties
	void ResetToInitialProperties() {
		// The selector position is not restored here; Animate resets it before each jump.
		UIUtil.SetHeight(_background, _initialBackgroundHeight);
		UIUtil.SetHeight(_upperBackground, _initialUpperBackgroundHeight);
		_titleAnchor.offset = _initialTitleAnchorOffset;
		_titleLabel.color = _initialTitleColor;
	}

	protected override void OnActivate() 
	{
		base.OnActivate();
		
		CaptureInitialProperties();
		
		_nameLabel.gameObject.SetActive(false);
		_textLabel.gameObject.SetActive(false);
		_portrait.gameObject.SetActive(false);
		_portraitBG.gameObject.SetActive(false);
		_line.gameObject.SetActive(false);
		
		_upperSelector.gameObject.SetActive(true);
		
		_upperPortraitList.gameObject.SetActive(true);

		_titleLabel.gameObject.SetActive(true);
		_titleLine.gameObject.SetActive(true);
		_titleLabel.text = Strings.GetString("IDENTIFYING");
		// Sizes the title underline to the width of the rendered label text.
		UIUtil.SetWidth(_titleLine, UIUtil.GetTextSize(_titleLabel).x);

		ResetToInitialProperties();
		
		var effect = global::Zenmetor.SoundManager.SoundManager.Instance.GetEffect("rbc_boss_id");
		// The finally block disposes the effect even if Play throws; Play runs without a null
		// check, unlike the Dispose call.
		try 
		{
			effect.Play();
		} 
		finally 
		{
			if (effect != null) effect.Dispose();
		}
	}

	public void Init(string name, string image, BossType bossType) 
	{
		_nameLabel.text = name;
		string path = string.Format("Bosses/{0}", image);
		// Portraits are loaded from the Resources folder under "Bosses/"; if nothing matches, the
		// cast yields null.
		_portrait.mainTexture = Resources.Load(path, typeof(Texture)) as Texture;
		
		// Seeds Unity's shared generator with a hash of the image name, so the same image always
		// gets the same details below as long as nothing else draws numbers in between.
		Random.seed = Util.JenkinsHash(image);
		
		switch(bossType)
		{
		case BossType.Human:
			// Integer Random.Range excludes its maximum: age is 27 to 42, height 5 or 6 feet plus
			// 0 to 11 inches, weight 170 to 239.
			_textLabel.text = 
				Strings.GetString("Age: ") + Random.Range(27, 43) + "\n" +
				Strings.GetString("H: ") + Random.Range(5, 7) + "'" + Random.Range(0, 12) + "'' " + 
				Strings.GetString("W: ") + Random.Range(170, 240) + Strings.GetString(" LBS") + "\n" +
				Random.Range(1, 100) + ", " + Random.Range(1, 50) + Strings.GetString(" STR., DETROIT");
			break;
		case BossType.Robot:
			_textLabel.text = 	
				Strings.GetString("Chassis: Android\n") + 
				Strings.GetString("Firmware: OCPNIX v") + Random.Range(1, 8) + "." + Random.Range(1, 10) + "\n" + 
				Strings.GetString("AI Generation: ") + Random.Range(1, 10) + Random.Range(1, 10) + Random.Range(1, 10) + Random.Range(1, 10) + (char)Random.Range(65, 91) + (char)Random.Range(65, 91);
			break;
		case BossType.Drone:
			_textLabel.text = 
				Strings.GetString("Chassis: UAV\n") + 
				Strings.GetString("Firmware: OCPNIX v") + Random.Range(1, 8) + "." + Random.Range(1, 10) + "\n" + 
				Strings.GetString("AI Generation: ") + Random.Range(1, 10) + Random.Range(1, 10) + Random.Range(1, 10) + Random.Range(1, 10) + (char)Random.Range(65, 91) + (char)Random.Range(65, 91);
			break;
		case BossType.Chicken:
			_textLabel.text = 
				Strings.GetString("Chassis: Bipod\n") + 
				Strings.GetString("Firmware: OCPNIX v") + Random.Range(1, 8) + "." + Random.Range(1, 10) + "\n" + 
				Strings.GetString("AI Generation: ") + Random.Range(1, 10) + Random.Range(1, 10) + Random.Range(1, 10) + Random.Range(1, 10) + (char)Random.Range(65, 91) + (char)Random.Range(65, 91);
			break;
		}
		StartCoroutine(Animate());
	}

	// Shuffles through portraits while identifying, then unrolls into the "wanted" poster.
	// Each phase of animation lasts for an arbitrarily defined number of seconds
	// Used to give a "wanted" enemy visual in Story Mode for example
	IEnumerator Animate() 
	{
		float identifyingTimeLeft = 1.5f;
		float portraitListUpdateTimeout = 0.10f;
		
		// Scales time so the cosine completes five cycles over the phase: a 1.5 s phase blinks
		// every 0.3 s. It uses absolute real time, so the phase of the blink depends on when the
		// popup opens.
		float identifyingAlphaAnimScale = Mathf.PI * 10 / identifyingTimeLeft;
		WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
		while (identifyingTimeLeft >= 0) {
			identifyingTimeLeft -= TimeControl.realTimeDelta;
			// Maps the cosine from -1 to 1 into alpha from 0 to 1.
			_titleLabel.alpha = (1 + Mathf.Cos(TimeControl.realTime * identifyingAlphaAnimScale)) / 2;
			
			portraitListUpdateTimeout -= TimeControl.realTimeDelta;
			if (portraitListUpdateTimeout <= 0) {
				portraitListUpdateTimeout = 0.1f;
				// Every 0.1 s the portrait sheet shifts by whole multiples of 0.2 in UV space; the
				// int cast truncates toward zero, so steps near zero come up more often.
				_upperPortraitList.uvRect = new Rect(
					0.2f * (int)(Util.Range(-1f, 1f) * 5),
					0.2f * (int)(Util.Range(-1f, 1f) * 5),
					1, 1);
				
				// Reset to initial position
				_upperSelector.transform.localPosition = _initialSelectorPosition;
				// Add random offset
				_upperSelector.transform.localPosition += new Vector3(Random.Range(0, 5) * 80, Random.Range(0, 5) * -80, 0);
			}
			
			yield return waitForEndOfFrame;
		}
		_upperSelector.gameObject.SetActive(false);
		_upperPortraitList.gameObject.SetActive(false);
		
		_titleLabel.gameObject.SetActive(false);
		_titleLine.gameObject.SetActive(false);
		
		// Unroll
		float unrollTimeLeft = 0.33f;
		float unrollStartHeight = _initialBackgroundHeight;
		float unrollTargetHeight = 575;
		float unrollStartHeightUpper = _initialUpperBackgroundHeight;
		float unrollTargetHeightUpper = 105;

		while (unrollTimeLeft >= 0) {
			unrollTimeLeft -= TimeControl.realTimeDelta;
			// Progress runs from 0 toward 1 as time runs out; Mathf.Lerp clamps it, so the last,
			// overshooting frame still lands on the target.
			UIUtil.SetHeight(_background, Mathf.Lerp(unrollStartHeight, unrollTargetHeight, 1 - unrollTimeLeft / 0.33f));
			UIUtil.SetHeight(_upperBackground, Mathf.Lerp(unrollStartHeightUpper, unrollTargetHeightUpper, 1 - unrollTimeLeft / 0.33f));
			yield return waitForEndOfFrame;
		}
		// Pins the exact final heights after the loop.
		UIUtil.SetHeight(_background, unrollTargetHeight);
		UIUtil.SetHeight(_upperBackground, unrollTargetHeightUpper);
		
		// Raises the title 75 units above its anchor for the poster layout;
		// ResetToInitialProperties restores the offset on the next activation.
		_titleAnchor.offset = new Vector3(0, 75);
		_titleLabel.gameObject.SetActive(true);
		
		_titleLabel.text = Strings.GetString("WANTED");
		_titleLabel.color = Color.red;
		_nameLabel.gameObject.SetActive(true);
		_textLabel.gameObject.SetActive(true);
		_portrait.gameObject.SetActive(true);
		_portraitBG.gameObject.SetActive(true);
		_line.gameObject.SetActive(true);
		
		// Wait till end of animation
		float wantedTimeLeft = 5;
		// Same five-cycle formula as above, so over 5 s the title blinks once per second.
		float wantedAlphaAnimScale = Mathf.PI * 10 / wantedTimeLeft;
		while (wantedTimeLeft >= 0) {
			wantedTimeLeft -= TimeControl.realTimeDelta;
			_titleLabel.alpha = (1 + Mathf.Cos(TimeControl.realTime * wantedAlphaAnimScale)) / 2;
			yield return waitForEndOfFrame;
		}
	}
}
