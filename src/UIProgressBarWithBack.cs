using UnityEngine;

/// <summary>
/// A bar over a back sprite (children "Bar" and "Back"); progressValue from 0 to 1 sets the bar's
/// width up to barMaxWidth, the bar's width on the view.
/// </summary>
public class UIProgressBarWithBack : MonoBehaviour
{
	protected UISprite bar;
	protected UISprite back;
	protected float barMaxWidth;

	private float _progressValue;

	public float progressValue
	{
		get { return _progressValue; }
		set
		{
			_progressValue = Mathf.Clamp01(value);
			UpdateState();
		}
	}

	protected virtual void Awake()
	{
		Util.GetComponent(this, ref bar, "Bar");
		Util.GetComponent(this, ref back, "Back");
		barMaxWidth = UIUtil.GetWidth(bar);
	}

	public virtual float GetBarWidth()
	{
		return barMaxWidth * progressValue;
	}

	protected virtual void UpdateState()
	{
		UIUtil.SetWidth(bar, GetBarWidth());
	}

	/// <summary>
	/// Resizes the back to width; the bar keeps its margins inside it.
	/// </summary>
	public void SetWidth(float width)
	{
		barMaxWidth += width - UIUtil.GetWidth(back);
		UIUtil.SetWidth(back, width);
		UpdateState();
	}
}
