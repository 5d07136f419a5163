using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Points NUI's proxy fonts at the fonts of the current locale. Labels use the proxies, so they
/// switch all at once. A locale without its own font view keeps the current one.
/// </summary>
public static class FontSetter
{
	public static void ResetCurrentFont()
	{
		if (!Singleton.Exists() || Singleton.nui == null)
			return;

		var nui = Singleton.nui;
		SetFont(nui.proxyFont, "proxy");
		SetFont(nui.proxyWideFont, "proxyWide");
		SetFont(nui.proxyDistortionFont, "proxyDistortion");
	}

	private static void SetFont(UIFont proxy, string proxyName)
	{
		if (proxy == null)
			return;
		// Font views are named after the proxy and the locale, e.g. "Fonts/proxy_ja".
		var view = Resources.Load("Fonts/" + proxyName + "_" + Strings.Locale) as GameObject;
		if (view != null)
		{
			proxy.replacement = view.GetComponent<UIFont>();
		}
	}
}
