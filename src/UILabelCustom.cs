using Zenmetor.Localization;

/// <summary>
/// A label that can show the string of a localisation key: setting localizedText.Id sets the text.
/// </summary>
public class UILabelCustom : UILabel
{
	public class LocalizedText
	{
		private UILabel _label;

		public LocalizedText(UILabel label)
		{
			_label = label;
		}

		public string Id
		{
			set { _label.text = Strings.GetString(value); }
		}
	}

	private LocalizedText _localizedText;

	public LocalizedText localizedText
	{
		get
		{
			if (_localizedText == null)
				_localizedText = new LocalizedText(this);
			return _localizedText;
		}
	}
}
