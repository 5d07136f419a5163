/*
 * Popup base that builds a standard 1100 by 600 backdrop and a top-right close button in
 * OnActivate. The close-button members read or change that button, so they can be used only after
 * activation; SetSize keeps the stored size and the sprite in step.
 */
using System;
using UnityEngine;

public class BasePopup : NUIPopup
{
	protected UIBaseButton _closeButton = null;
	protected UISprite _background = null;

	public UISprite BackGround
	{
		get { return _background; }
	}
	
	private float _width = 0;
	private float _height = 0;

	public bool closeButtonEnabled
	{
		get { return _closeButton.gameObject.activeSelf; }
		set { _closeButton.gameObject.SetActive(value); }
	}
	
	public void SetCloseButtonAction(Action onClick)
	{
		// Adds to the Close handler assigned in OnActivate, which replaces any handlers added
		// before activation.
		_closeButton.onClick += onClick;
	}

	/// <summary>
	/// Both setters go through SetSize, so an override sees every size change with both dimensions.
	/// </summary>
	public float width { get { return _width; } set { SetSize(value, height); } }
	public float height { get { return _height; } set { SetSize(width, value); } }
	public virtual void SetSize(float width, float height) { _width = width; _height = height; UIUtil.SetSize(_background, width, height); }

	protected override void OnActivate()
	{
		CheckPanelExists();
	
		_background = AttachPrefab<UISprite>("PopupBack", transform);
		
		SetSize(1100f, 600f);
		
		_closeButton = AttachPrefab<UIBaseButton>("CloseButton", transform);
		SetZOrder(_closeButton, -1);
		// Placed at the top-right corner of the background, 60 units left and 50 down, and drawn
		// in front of it at z -1.
		LayoutAbsolute(_closeButton, UIAnchorCustom.Side.TopRight, -60, -50, _background);
		_closeButton.onClick = Close;
		
		base.OnActivate();
	}
}
