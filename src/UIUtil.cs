using System.Globalization;
using UnityEngine;

/// <summary>
/// UI helpers: currency symbols and colours, formatted amounts, screen size in UI units, and sizes,
/// textures and materials of widgets. As in NGUI, a widget's size is its local scale (a label's is
/// its font size).
/// </summary>
public static class UIUtil
{
	// Glyphs the UI font draws as icons.
	public const string EnSymbol = "\u26A1";
	public const string FpSymbol = "\u2726";
	public const string HcSymbol = "\u25C6";
	public const string RpSymbol = "\u25B2";
	public const string ScSymbol = "\u25CF";
	public const string SuitSymbol = "\u2666";

	public static readonly Color HcColor = new Color(1f, 0.8f, 0.2f, 1f);
	public static readonly Color RpColor = new Color(0.4f, 0.7f, 1f, 1f);
	public static readonly Color ScColor = new Color(0.55f, 0.95f, 0.4f, 1f);

	/// <summary>
	/// The NGUI colour tag, "[rrggbb]".
	/// </summary>
	public static string ToNGUIString(Color c)
	{
		return string.Format("[{0:x2}{1:x2}{2:x2}]", Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f), Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f), Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f));
	}

	/// <summary>
	/// "hard" and "soft" give hard and soft currency; anything else is shown as rp.
	/// </summary>
	public static string FormatCurrencyString(int amount, string currency, bool useSignAbove1000 = false)
	{
		if (currency == "hard")
			return FormatHcCurrencyString(amount, useSignAbove1000);
		if (currency == "soft")
			return FormatScCurrencyString(amount, useSignAbove1000);
		return FormatRpCurrencyString(amount, useSignAbove1000);
	}

	/// <summary>
	/// Coloured symbol and amount; the colour tag is left open for the caller to close.
	/// </summary>
	public static string FormatHcCurrencyString(int amount, bool useSignAbove1000 = false)
	{
		return ToNGUIString(HcColor) + HcSymbol + FormatAmount(amount, useSignAbove1000);
	}

	public static string FormatScCurrencyString(int amount, bool useSignAbove1000 = false)
	{
		return ToNGUIString(ScColor) + ScSymbol + FormatAmount(amount, useSignAbove1000);
	}

	public static string FormatRpCurrencyString(int amount, bool useSignAbove1000 = false)
	{
		return ToNGUIString(RpColor) + RpSymbol + FormatAmount(amount, useSignAbove1000);
	}

	/// <summary>
	/// With the sign, thousands are shortened: 1500 gives "1.5K".
	/// </summary>
	private static string FormatAmount(int amount, bool useSignAbove1000)
	{
		if (useSignAbove1000 && amount >= 1000)
			return (amount / 1000f).ToString("0.#", CultureInfo.InvariantCulture) + "K";
		return amount.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// UI units per screen pixel, from the UI root's height.
	/// </summary>
	public static float PixelsToLocal()
	{
		return (float)Singleton.nui.GetComponent<UIRoot>().activeHeight / Screen.height;
	}

	public static float ScreenWidth()
	{
		return Screen.width * PixelsToLocal();
	}

	public static float ScreenHeight()
	{
		return Screen.height * PixelsToLocal();
	}

	public static float GetWidth(UIWidget widget)
	{
		return widget.cachedTransform.localScale.x;
	}

	public static float GetHeight(UIWidget widget)
	{
		return widget.cachedTransform.localScale.y;
	}

	public static void SetWidth(UIWidget widget, float width)
	{
		SetSize(widget, width, GetHeight(widget));
	}

	public static void SetHeight(UIWidget widget, float height)
	{
		SetSize(widget, GetWidth(widget), height);
	}

	public static void SetSize(UIWidget widget, float width, float height)
	{
		widget.cachedTransform.localScale = new Vector3(width, height, widget.cachedTransform.localScale.z);
	}

	public static void SetFontSize(UILabel label, float size)
	{
		SetSize(label, size, size);
	}

	/// <summary>
	/// The printed text's size in the label's parent units.
	/// </summary>
	public static Vector2 GetTextSize(UILabel label)
	{
		return Vector2.Scale(label.relativeSize, label.cachedTransform.localScale);
	}

	public static void ResizeToSpriteSize(this UISprite sprite, float scale = 1f)
	{
		sprite.MakePixelPerfect();
		SetSize(sprite, GetWidth(sprite) * scale, GetHeight(sprite) * scale);
	}

	public static void SetMaterial(UIWidget widget, Material material)
	{
		widget.material = material;
	}

	public static void SetTexture(this UITexture texture, Texture image)
	{
		texture.mainTexture = image;
	}

	/// <summary>
	/// imagePath is a path under Resources.
	/// </summary>
	public static void SetTexture(this UITexture texture, string imagePath)
	{
		SetTexture(texture, Resources.Load(imagePath) as Texture);
	}

	/// <summary>
	/// Sizes the widget to the image's pixels times scale; without an image only the texture is
	/// cleared.
	/// </summary>
	public static void SetTextureAndResize(UITexture texture, Texture image, float scale)
	{
		SetTexture(texture, image);
		if (image != null)
			SetSize(texture, image.width * scale, image.height * scale);
	}

	public static void SetTextureAndResize(UITexture texture, string imagePath, float scale)
	{
		SetTextureAndResize(texture, Resources.Load(imagePath) as Texture, scale);
	}

	/// <summary>
	/// Shows the centre part (width and height as fractions of the image) and shrinks the widget,
	/// taken to be at the full image's size, by the same fractions.
	/// </summary>
	public static void SetCrop(UITexture texture, float width, float height)
	{
		SetSize(texture, GetWidth(texture) * width, GetHeight(texture) * height);
		texture.uvRect = new Rect((1f - width) / 2f, (1f - height) / 2f, width, height);
	}

	/// <summary>
	/// Puts the texture on the outlined UI shader (or back on the plain one) with the glow's colour
	/// and width.
	/// </summary>
	public static void SetGlowOutline(UITexture texture, bool enabled, Color color, float width)
	{
		NUIEffectsManager effects = Singleton.nui.effectsManager;
		Material material = new Material(enabled ? effects.outlinedShader : effects.coloredShader);
		material.mainTexture = texture.mainTexture;
		if (enabled)
		{
			material.SetColor("_OutlineColor", color);
			material.SetFloat("_OutlineWidth", width);
		}
		texture.material = material;
	}

	public static void SetupTierIcon(UISprite icon, int tier)
	{
		icon.spriteName = "Tier" + tier;
	}

	public static void SetActive(Component component, bool active)
	{
		component.gameObject.SetActive(active);
	}

	public static bool IsActive(Component component)
	{
		return component.gameObject.activeSelf;
	}
}
