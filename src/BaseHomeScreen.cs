/*
 * Base for home screens that may own a HomeOverlay while active. Activation opens it when
 * IsWithHomeOverlay allows and deactivation closes it. The back-button calls forward to it and do
 * nothing while none is open.
 */
using System;
using UnityEngine;

public abstract class BaseHomeScreen : NUIScreen
{
	protected HomeOverlay _homeOverlay;

	protected virtual bool IsWithHomeOverlay()
	{
		return true;
	}

	protected virtual bool ArePRButtonsVisible()
	{
		return true;
	}

	public Action GetLastBackAction()
	{
		return (!(_homeOverlay != null)) ? null : _homeOverlay.lastBackButtonAction;
	}

	public void SetBackButtonAction(Action action)
	{
		if (_homeOverlay != null)
		{
			_homeOverlay.SetBackButtonAction(action);
		}
	}

	public void AddBackButtonAction(Action action)
	{
		if (_homeOverlay != null)
		{
			_homeOverlay.AddBackButtonAction(action);
		}
	}

	protected override void OnActivate()
	{
		Singleton.shopData.TryReload();
		if (IsWithHomeOverlay())
		{
			_homeOverlay = HomeOverlay.Open();
		}
		// The overlay opens before base activation, but its PR-button visibility is set afterwards
		// from the subclass override.
		base.OnActivate();
		if (_homeOverlay != null)
		{
			_homeOverlay.SetPRButtonsVisible(ArePRButtonsVisible());
		}
	}

	protected override void OnDeactivate()
	{
		if (_homeOverlay != null)
		{
			_homeOverlay.Close();
			_homeOverlay = null;
		}
		base.OnDeactivate();
	}
}
