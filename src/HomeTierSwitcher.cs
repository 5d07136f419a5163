/*
 * The left and right arrows step a tier number clamped to [minTier, maxTier]. Every set updates
 * the label and raises onTierChanged, even when the value did not change.
 */
using UnityEngine;
using System;

public class HomeTierSwitcher : MonoBehaviour {
	
	public Action<int> onTierChanged;
	
	public int minTier = 1;
	public int maxTier = 3;
	private int _tier = -1;
	
	public int currentTier {
		get {
			return _tier;
		}
		
		set {
			// With tiers 1..3, pressing next at 3 sets 3 again and still fires onTierChanged.
			_tier = Mathf.Clamp(value, minTier, maxTier);
			
			_tierLabel.text = "Tier " + _tier;
			
			if (onTierChanged != null) {
				onTierChanged.Invoke(_tier);
			}
		}
	}
	
	private UILabel _tierLabel;
	private UIBaseButton _nextTierButton, _prevTierButton;
	
	// Use this for initialization
	void Awake () {
		_tierLabel = transform.Find("TierLabel").GetComponent<UILabel>();
		_nextTierButton = transform.Find("RightArrow").GetComponent<UIBaseButton>();
		_prevTierButton = transform.Find("LeftArrow").GetComponent<UIBaseButton>();
		
		// This sets the starting tier and label before any button has been pressed.
		currentTier = minTier;
		
		_prevTierButton.onClick += () => {
			currentTier = currentTier - 1;
		};
		
		_nextTierButton.onClick += () => {
			currentTier = currentTier + 1;
		};
	}
}
