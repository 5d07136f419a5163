using System;
using UnityEngine;

/// <summary>
/// A button on NGUI's touch messages: OnClick runs onClick unless the button is disabled, and
/// OnPress tracks isPressed and reports to onPress, OnDrag reports the drag to onDrag.
/// </summary>
public class UIBaseButton : MonoBehaviour
{
	public Action onClick;
	public Action<bool> onPress;
	public Action<Vector2> onDrag;
	public bool isDisabled;

	public bool isPressed { get; private set; }

	private Transform _cachedTransform;
	public Transform cachedTransform
	{
		get
		{
			if (_cachedTransform == null)
				_cachedTransform = transform;
			return _cachedTransform;
		}
	}

	public BoxCollider boxCollider
	{
		get { return GetComponent<BoxCollider>(); }
	}

	protected virtual void OnClick()
	{
		if (!isDisabled && onClick != null)
			onClick();
	}

	protected virtual void OnPress(bool pressed)
	{
		isPressed = pressed;
		if (onPress != null)
			onPress(pressed);
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (onDrag != null)
			onDrag(delta);
	}
}
