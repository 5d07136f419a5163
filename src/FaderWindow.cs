using UnityEngine;

/// <summary>
/// A window over everything that fades the screen to black when it opens; IsFading is true while
/// the fade runs.
/// </summary>
public class FaderWindow : NUIWindow
{
	public float fadeDuration = 0.3f;

	private UIAnimationAlphaPanel _fade;

	public static FaderWindow Open()
	{
		return NUIWindow.Open<FaderWindow>();
	}

	public override DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Top;
	}

	public override float GetFadeAlpha()
	{
		return 1f;
	}

	protected override void OnActivate()
	{
		CheckPanelExists();
		_fade = AddTempComponent<UIAnimationAlphaPanel>();
		_fade.destroyOnFinish = false;
		_fade.Setup(0f, 1f, 0f, fadeDuration, Interpolators.EasingType.Linear).ForcePlay();
	}

	public bool IsFading()
	{
		return _fade != null && _fade.isPlaying;
	}
}
