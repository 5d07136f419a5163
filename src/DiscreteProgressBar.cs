using UnityEngine;

/// <summary>
/// A progress bar that fills in whole steps only.
/// </summary>
public class DiscreteProgressBar : UIProgressBarWithBack
{
	public int steps = 20;

	public override float GetBarWidth()
	{
		// The small margin keeps a whole step such as 7/20 from flooring to 6.
		return barMaxWidth * Mathf.Floor(progressValue * steps + 0.001f) / steps;
	}
}
