/*
 * Holds Color fields whose initializers are only defaults: Unity serializes public fields, so a
 * value saved on the component replaces the one written here.
 */
using UnityEngine;

/// <summary>
/// The UI palette, on the NUI object; values can be set on its view.
/// </summary>
public class UIColors : MonoBehaviour
{
	/// <summary>
	/// Every color here has alpha 1, so all are fully opaque, and each channel lies in the 0 to 1
	/// range that Color uses.
	/// </summary>
	public Color energyColor = new Color(1f, 0.85f, 0.2f, 1f);

	// Backgrounds of UIMainButton, one per style.
	public Color mainButtonNormal = new Color(0.5f, 0.55f, 0.6f, 1f);
	public Color mainButtonPositive = new Color(0.2f, 0.75f, 0.3f, 1f);
	public Color mainButtonNegative = new Color(0.85f, 0.25f, 0.2f, 1f);
	public Color mainButtonBlue = new Color(0.2f, 0.5f, 0.95f, 1f);
	public Color mainButtonRed = new Color(0.9f, 0.1f, 0.1f, 1f);
	public Color mainButtonGood = new Color(1f, 0.75f, 0.1f, 1f);
	public Color mainButtonMisc = new Color(0.6f, 0.3f, 0.85f, 1f);
	public Color mainButtonSwap = new Color(0.1f, 0.75f, 0.75f, 1f);
	/// <summary>
	/// Equal red, green and blue channels at 0.35 give a neutral grey.
	/// </summary>
	public Color mainButtonDisabled = new Color(0.35f, 0.35f, 0.35f, 1f);

	public Color settingSound = new Color(0.3f, 0.8f, 1f, 1f);
	public Color settingMusic = new Color(0.9f, 0.5f, 1f, 1f);
	public Color settingSensitivity = new Color(1f, 0.7f, 0.2f, 1f);

	public Color statsPositive = new Color(0.3f, 0.9f, 0.3f, 1f);
	public Color statsNegative = new Color(0.95f, 0.25f, 0.2f, 1f);
	public Color statsBlue = new Color(0.3f, 0.6f, 1f, 1f);
}
