/*
 * Typewriter effect for a UILabel. On play it takes the forced text (used once) or the label's
 * text, and optionally starts a looping sound. Each update reveals characters up to the eased
 * position. NGUI color tags are revealed whole, and a random letter flickers at the cursor. Stop
 * ends and disposes the sound.
 */
using System;
using UnityEngine;

using Zenmetor.SoundManager;

public class UIAnimationTypingText : UIAnimation
{
	/// <summary>
	/// Characters per second. Zero or less keeps the duration given to Setup.
	/// </summary>
	public float speed = -1;

	private string _text;
	private string _readyText;
	private int _length;
	
	private UILabel _label;

	private string _forcedText;

	public string typingSound;
	private ISoundEffectInstance _typingSoundEffect;

	public UIAnimationTypingText Setup(float speed, float delay, float duration, Interpolators.EasingType easingType)
	{
		this.speed = speed;

		return Setup(delay, duration, easingType) as UIAnimationTypingText;
	}

	public UIAnimationTypingText Setup(string forcedText, float delay, float duration, Interpolators.EasingType easingType = Interpolators.EasingType.Linear)
	{
		_forcedText = forcedText;

		return Setup(delay, duration, easingType) as UIAnimationTypingText;
	}

	protected override void OnPlay()
	{
		_label = GetComponent<UILabel>();

		if(_label != null)
		{
			// A forced text wins over the label and is cleared, so the next Play reads the label
			// again.
			_text = !string.IsNullOrEmpty(_forcedText) ? _forcedText : _label.text;
			_length = _text.Length;
			_readyText = string.Empty;
			_forcedText = null;
		}

		if(!string.IsNullOrEmpty(typingSound))
		{
			_typingSoundEffect = SoundManager.Instance.GetEffectInstance(typingSound);
			_typingSoundEffect.Play();
		}

		if(speed > 0f)
		{
			// For example, 20 characters at speed 40 give a duration of 0.5.
			duration = _length / speed;
		}
	}

	protected override void OnUpdate(float factor)
	{
		if(_label != null && _length > 0)
		{
			// For a 10-character text at factor 0.25, Lerp gives 2.5, which Mathf.RoundToInt
			// rounds to 2.
			int pos = Mathf.RoundToInt(Mathf.Lerp(0, _length, factor));

			// NGUI label Control lenght
			int encoding = 0;
			while (pos - _readyText.Length > 0)
			{
				char c = _text[_readyText.Length];
				_readyText += c;
				// For "[ff0000]Hi" at pos 1, the '[' is followed by 'f', so encoding is 7. The ']'
				// at index 7 equals 1 + 7 - 1, so "ff0000]" is appended at once and the tag never
				// shows partly typed.
				if(c == '[' && _readyText.Length < _length)
				{
					// "[-]" takes 2 more characters after '[', and "[rrggbb]" takes 7; a bracket
					// not closed right there is plain text.
					encoding = _text[_readyText.Length] == '-' ? 2 : 7;
					if(_text.IndexOf(']', _readyText.Length) == _readyText.Length + encoding - 1)
						_readyText += _text.Substring(_readyText.Length, encoding);
				}
			}

			string newText = _readyText;

			// Цифра или буква - отрисовать дополнительную рандомную букву
			if (pos < _length && pos > 0 && Char.IsLetterOrDigit(_text [pos])) {
				// The int overload of Random.Range excludes its upper bound. The flicker letter
				// matches the case of the upcoming character and is replaced on the next update.
				if (Char.IsUpper(_text, pos)) {
					newText += ((char)UnityEngine.Random.Range(65, 90)).ToString();
				} else {
					newText += ((char)UnityEngine.Random.Range(97, 122)).ToString();
				}
			}

			_label.text = newText;
		}
	}

	protected override void OnStop()
	{
		if(_typingSoundEffect != null)
		{
			_typingSoundEffect.Stop();
			_typingSoundEffect.Dispose();
		}
	}
}
