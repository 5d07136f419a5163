using UnityEngine;

/// <summary>
/// A glow flash over a reward: the "RewardFx" view is put beside this object, at shift from its
/// position, swells to its own size times scale and shrinks away over the run, then is removed.
/// </summary>
public class UIAnimationRewardFx : UIAnimation
{
	public Vector3 shift;
	public Vector3 scale = Vector3.one;

	private Transform _fx;
	private Vector3 _fxScale;

	protected override void OnPlay()
	{
		_fx = (Instantiate(Resources.Load("RewardFx")) as GameObject).transform;
		_fxScale = _fx.localScale;
		_fx.parent = transform.parent;
		_fx.localPosition = transform.localPosition + shift;
		_fx.localRotation = Quaternion.identity;
		_fx.localScale = Vector3.zero;
	}

	protected override void OnUpdate(float factor)
	{
		_fx.localScale = Vector3.Scale(_fxScale, scale) * Mathf.Sin(factor * Mathf.PI);
	}

	protected override void OnStop()
	{
		Destroy(_fx.gameObject);
	}
}
