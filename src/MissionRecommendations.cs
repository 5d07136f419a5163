/*
 * Grades how well the player's equipped weapon, suit and weapon type fit a mission, shows the
 * grades on three recommendation buttons, and sets up buttons that resolve a shortfall. Static
 * helpers turn stat ratios into a Difficulty grade. Init must run first, because it stores the
 * mission and difficulty that the lock properties and the resolver setups read. Init colours each
 * icon, sets its check sprite and click handler, then opens the tip for the worst grade. Each icon
 * click retargets the shared tip panel through SetTipOnIcon, which restarts one shared animation
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.Localization;
using UnityEngine;

public class MissionRecommendations : MonoBehaviour {
	public UISimpleButton suitButton;
	public UISimpleButton powerButton;
	public UISimpleButton weaponButton;

	public UITexture suitIcon;
	public UISprite powerIcon;
	public UISprite weaponIcon;

	public UISprite suitCheck;
	public UISprite powerCheck;
	public UISprite weaponCheck;

	public UISprite tipBack;
	public UISprite tipArrow;
	public UILabel tipLabel;
	public UILabel tipTitle;

	public Color[] tipColors;
	public Color softRestrictionColor;

	/// <summary>
	/// Grades run from best to worst, and Min and Max bound the range the clamps below use.
	/// Restricted means a lock when the mission's strict flag is set and a soft recommendation
	/// otherwise; the properties below and the Set helpers tell the two apart.
	/// </summary>
	public enum Difficulty
	{
		Min = 0,

		Easy = 0,
		Challenging,
		Hard,
		Extreme,
		Restricted,

		Max = 4
	};
	public Difficulty difficultyPower { get; private set; }
	public Difficulty difficultySuit { get; private set; }
	public Difficulty difficultyWeapon { get; private set; }

	/// <summary>
	/// Power has no strict flag, so a Restricted power grade is always a lock.
	/// </summary>
	public bool isLockedByPower {
		get { return difficultyPower == Difficulty.Restricted; }
	}
	
	/// <summary>
	/// These read _mission, which only Init assigns.
	/// </summary>
	public bool isLockedBySuit {
		get { return difficultySuit == Difficulty.Restricted && _mission.isNeedCostumeStrict; }
	}
	
	public bool isLockedByWeapon {
		get { return difficultyWeapon == Difficulty.Restricted && _mission.isNeedWeaponsStrict; }
	}
	
	public bool isSuitRecommended {
		get { return difficultySuit == Difficulty.Restricted && !_mission.isNeedCostumeStrict; }
	}

	public bool isWeaponRecommended {
		get { return difficultyWeapon == Difficulty.Restricted && !_mission.isNeedWeaponsStrict; }
	}

	private MissionData _mission;
	private Mission.Difficulty _difficulty;
	/// <summary>
	/// One list holds every tip animation, so SetTipOnIcon can stop the previous run before it
	/// starts a new one.
	/// </summary>
	private UIAnimationList _anims = new UIAnimationList(16);

	protected void Awake() {
	}

	/// <summary>
	/// Extra firepower that a training mission asks for at the given difficulty, read from the
	/// mission's diffMod list. Entries 0, 1 and 2 serve Easy, Normal and Hard; any other difficulty
	/// and every non-training mission get 0. The whole list is parsed with int.Parse before the
	/// training check, so a non-numeric entry throws for any mission.
	/// </summary>
	public static float PowerDelta(MissionData m, Mission.Difficulty d) {
		var values = m.diffMod.HumanListToList().Select(s => int.Parse(s)).ToList();

		if (m.IsTraining()) {
			return
				d == Mission.Difficulty.Easy ? values.Peek(0, 0) :
					d == Mission.Difficulty.Normal ? values.Peek(1, 2) :
					d == Mission.Difficulty.Hard ? values.Peek(2, 4) :
					0;
		} else {
			return 0;
		}
	}

	/// <summary>
	/// Same scheme as PowerDelta, applied to the suit level and using entries 3, 4 and 5 of
	/// diffMod.
	/// </summary>
	public static float SuitDelta(MissionData m, Mission.Difficulty d) {
		var values = m.diffMod.HumanListToList().Select(s => int.Parse(s)).ToList();

		if (m.IsTraining()) {
			return
				d == Mission.Difficulty.Easy ? values.Peek(3, 0) :
					d == Mission.Difficulty.Normal ? values.Peek(4, 2) :
					d == Mission.Difficulty.Hard ? values.Peek(5, 4) :
					0;
		} else {
			return 0;
		}
	}

	/// <summary>
	/// Grades the equipped weapon's power against the mission power plus PowerDelta. FindLastIndex
	/// takes the last threshold in powerRatiosList that the ratio reaches, and the grade is 4 minus
	/// one more than that index. With thresholds [0.5, 0.75, 1, 1.25] and a ratio of 1.1, the last
	/// index reached is 2, giving 4 - 3 = 1 (Challenging). A ratio under every threshold gives
	/// index -1 and grade 4 (Restricted).
	/// </summary>
	public static Difficulty DifficultyPower(MissionData m, Mission.Difficulty d) {
		WeaponData equipped = Singleton.playerInfo.weapons.GetEquippedWeaponData();

		List<float> ratios = m.powerRatiosList;
		const int maxRatio = 4;
		float ratio = equipped.power / (m.power + MissionRecommendations.PowerDelta(m, d));
		int diff = maxRatio - (ratios.FindLastIndex(r => ratio >= r) + 1);
		
		// The clamp keeps the cast inside the enum when the list has more than four thresholds:
		// with six, a ratio above all of them gives 4 - 6 = -2, which is clamped to Easy.
		return (Difficulty)Mathf.Clamp(diff, 0, 4);
	}

	/// <summary>
	/// Grades the suit the same way. It uses the suit upgrade level when the mission names no
	/// costume, and the equipped costume's level when it does. Wearing none of the named costumes
	/// returns Restricted before any ratio is taken. After that check, a mission suit value of 0
	/// counts as Easy.
	/// </summary>
	public static Difficulty DifficultySuit(MissionData m, Mission.Difficulty d) {
		int suit;
		if (m.needCostumesList.Count == 0) {
			suit = Singleton.playerInfo.upgrades.GetSuitUpgradesLevel();
		} else {
			CostumeData equipped = Singleton.playerInfo.costumes.GetEquippedCostumeData();
			if (!m.needCostumesList.Contains(equipped.id))
				return Difficulty.Restricted;

			suit = equipped.level;
		}

		if (m.suit == 0)
			return Difficulty.Easy;

		List<float> ratios = m.powerRatiosList;
		const int maxRatio = 4;
		// suit is an int but the divisor is a float, so this is real division: level 3 against a
		// required 4 gives 0.75.
		float ratio = suit / (m.suit + MissionRecommendations.SuitDelta(m, d));
		int diff = maxRatio - (ratios.FindLastIndex(r => ratio >= r) + 1);

		return (Difficulty)Mathf.Clamp(diff, 0, 4);
	}

	/// <summary>
	/// Fills all three buttons for one mission and difficulty. Each tip handler is a closure that
	/// reads the difficulty properties at click time.
	/// </summary>
	public void Init(MissionData mission, Mission.Difficulty difficulty) {
		_mission = mission;
		_difficulty = difficulty;
		WeaponData eqipped = Singleton.playerInfo.weapons.GetEquippedWeaponData();

		difficultyPower = DifficultyPower(mission, difficulty);

		SetCheck(powerCheck, difficultyPower);

		powerButton.onClick = () => {
			SetTipOnIcon(powerIcon, Strings.GetStringFormat("Weapon with firepower {0:0} recommended.", UIUtil.FpSymbol + (int)(mission.power + MissionRecommendations.PowerDelta(mission, difficulty))),
			             difficultyPower);
		};

		SetColor(powerIcon, difficultyPower);
		// The button background takes the icon's grade colour at a third of its opacity.
		powerButton.background.color = powerIcon.color.SetA(0.33f);

		difficultySuit = DifficultySuit(mission, difficulty);

		// The suit icon shows the first named costume, or the starting costume when the mission
		// names none.
		CostumeShopItem costume = Singleton.shopData.GetCostumeShopItemByCostume(_mission.needCostumesList.Count > 0 ? _mission.needCostumesList.First() : Singleton.data.common.startCostume);
		suitIcon.SetTexture(costume.miniIcon);

		SetColor(suitIcon, difficultySuit, _mission.isNeedCostumeStrict);
		suitButton.background.color = suitIcon.color.SetA(0.33f);
		SetCheck(suitCheck, difficultySuit, _mission.isNeedCostumeStrict);

		var suitLevelRecommended = (int)(mission.suit + MissionRecommendations.SuitDelta(mission, difficulty));
		// There are three tip texts: named costumes with a level; named costumes alone, worded as
		// needed or recommended by the strict flag; or a plain suit level.
		if (_mission.needCostumesList.Count > 0) {
			// Joins the costume names with the localized "or", as in "A or B".
			string listStr = string.Join(" " + Strings.GetString("or") + " ", mission.needCostumesNamesList.ToArray());
			if (_mission.suit > 0) {
				suitButton.onClick = () => SetTipOnIcon(
					suitIcon,
					Strings.GetStringFormat("{0} level {1:0} is needed", listStr, suitLevelRecommended),
					difficultySuit,
					strict: _mission.isNeedCostumeStrict);
			} else {
				suitButton.onClick = () => SetTipOnIcon(
					suitIcon,
					string.Format(mission.isNeedCostumeStrict ? Strings.GetString("{0} is needed") : Strings.GetString("{0} is recommended"), listStr),
					difficultySuit, 
					strict: _mission.isNeedCostumeStrict);
			}
		} else {
			suitButton.onClick = () => SetTipOnIcon(suitIcon, Strings.GetStringFormat("Suit level {0:0} recommended.", UIUtil.SuitSymbol + suitLevelRecommended),
			                  difficultySuit, strict: _mission.isNeedCostumeStrict);
		}

		var restrictionTipStringTemplate = mission.isNeedWeaponsStrict ?
			Strings.GetString("{0} is needed") : Strings.GetString("{0} is recommended");
		const int antagonistTierPenaltyDifficulty = (int)Difficulty.Restricted;

		// On story missions, only weapons of the mission's tier or of tier 0 fit. A mismatch
		// starts the weapon grade at Restricted before any type or list check; other missions
		// always start at Easy.
		var isTierCompatible = !mission.IsStory() || (mission.tier == eqipped.tier || eqipped.tier == 0);
		difficultyWeapon = (Difficulty)(isTierCompatible ? 0 : antagonistTierPenaltyDifficulty);

		// A named weapon type takes precedence over a weapon list. Enum.Parse throws if the name
		// matches no WeaponData.Type member.
		if (!string.IsNullOrEmpty(_mission.needWeaponType)) {
			weaponButton.gameObject.SetActive(true);

			var neededType = (WeaponData.Type)Enum.Parse(typeof(WeaponData.Type), _mission.needWeaponType);

			weaponIcon.spriteName = neededType.ToSpriteName();
			weaponIcon.ResizeToSpriteSize();

			if (eqipped.type != neededType || !isTierCompatible) {
				difficultyWeapon = Difficulty.Restricted;
			}

			SetCheck(weaponCheck, difficultyWeapon, _mission.isNeedWeaponsStrict);

			weaponButton.onClick = () => SetTipOnIcon(
				weaponIcon,
				string.Format(restrictionTipStringTemplate, neededType.ToLocalizedName(false)),
				difficultyWeapon, 
				strict: _mission.isNeedWeaponsStrict);

			SetColor(weaponIcon, difficultyWeapon, _mission.isNeedWeaponsStrict);
			weaponButton.background.color = weaponIcon.color.SetA(0.33f);
		} else if (_mission.needWeaponsList.Count > 0) {
			weaponButton.gameObject.SetActive(true);
			var needWeapons = _mission.needWeaponsList.Select(w => Singleton.data.weapons[w]);
			// The icon shows the type of the first listed weapon. Equipping any listed weapon
			// clears the restriction, but the tier rule still applies.
			weaponIcon.spriteName = needWeapons.First().type.ToSpriteName();
			weaponIcon.ResizeToSpriteSize();

			if (!needWeapons.Contains(eqipped) || !isTierCompatible) {
				difficultyWeapon = Difficulty.Restricted;
			}

			SetCheck(weaponCheck, difficultyWeapon, _mission.isNeedWeaponsStrict);

			string sep = " " + Strings.GetString("or") + " ";
			weaponButton.onClick = () => SetTipOnIcon(
				weaponIcon,
				string.Format(restrictionTipStringTemplate, string.Join(sep, mission.needWeaponsNamesList.ToArray())),
				difficultyWeapon, 
				strict: _mission.isNeedWeaponsStrict);

			SetColor(weaponIcon, difficultyWeapon, _mission.isNeedWeaponsStrict);
			weaponButton.background.color = weaponIcon.color.SetA(0.33f);
		} else {
			// With no weapon requirement the button is hidden. difficultyWeapon still keeps the
			// tier result, though, so a tier mismatch can still make it the highest grade below.
			weaponButton.gameObject.SetActive(false);
		}
		
		print(string.Format("power: {0}, suit: {1}, req: {2}, diff: {3}", difficultyPower, difficultySuit, difficultyWeapon, difficulty.ToStringShort()));

		// Opens the tip for the highest grade, with ties going to power and then to suit. If the
		// weapon grade is highest but its button is hidden, the tip panel is hidden instead.
		if (difficultyPower >= difficultySuit && difficultyPower >= difficultyWeapon) {
			powerButton.onClick.Invoke();
		} else if (difficultySuit >= difficultyWeapon) {
			suitButton.onClick.Invoke();
		} else if (weaponButton.gameObject.activeSelf) {
			weaponButton.onClick.Invoke();
		} else {
			SetTipOnIcon(null, null, Difficulty.Easy);
		}
	}

	/// <summary>
	/// Picks RecommendationIcon1 to RecommendationIcon5 from the grade. A non-strict Restricted
	/// shows the Hard icon. A null strict keeps Restricted, which is how the power check is shown.
	/// </summary>
	private void SetCheck(UISprite sprite, Difficulty difficulty, bool? strict = null) {
		if (strict.HasValue && !strict.Value && difficulty == Difficulty.Restricted) {
			difficulty = Difficulty.Hard;
		}
		
		sprite.spriteName = "RecommendationIcon" + ((int)difficulty + 1);
		sprite.ResizeToSpriteSize();
	}

	private void SetColor(UIWidget widget, Difficulty difficulty, bool? strict = null) {
		if (strict.HasValue && !strict.Value && difficulty == Difficulty.Restricted) {
			widget.color = softRestrictionColor;
		} else {
			// The modulo wraps grades past the end of tipColors: with three colours, Extreme
			// reuses the first and Restricted the second.
			widget.color = tipColors[(int)difficulty % (int)tipColors.Length];
		}
	}

	/// <summary>
	/// Points the shared tip at one icon. A null icon hides the tip's parent object and returns,
	/// which Init uses when no button should open. Otherwise the previous animations stop, the
	/// arrow glides to the icon, and the title and text are recoloured and animated in again.
	/// </summary>
	private void SetTipOnIcon(UIWidget icon, string text, Difficulty difficulty, bool? strict = null) {
		tipBack.cachedTransform.parent.gameObject.SetActive(icon != null);
		if (icon == null)
			return;

		bool isSoftRestriction = strict.HasValue && !strict.Value && difficulty == Difficulty.Restricted;

		_anims.StopAndClear();

		// Only x follows the icon, taken from the icon's parent; the arrow keeps its own y.
		var textureTo = new Vector2(icon.cachedTransform.parent.localPosition.x, tipArrow.cachedTransform.localPosition.y);
		_anims.Add(tipArrow.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(tipArrow.cachedTransform.localPosition, textureTo, 0.3f, 0.5f, Interpolators.EasingType.ExponentialOut));

		tipLabel.text = text;
		var color = isSoftRestriction ? softRestrictionColor : tipColors[(int)difficulty % tipColors.Length];

		tipTitle.color = color;
		tipLabel.color = color;
		// A non-strict Restricted reads RECOMMENDED in the soft colour instead of RESTRICTED.
		tipTitle.text = 
			isSoftRestriction ? Strings.GetString("RECOMMENDED") :
			difficulty == Difficulty.Easy ? Strings.GetString("EASY") :
			difficulty == Difficulty.Challenging ? Strings.GetString("CHALLENGING") :
			difficulty == Difficulty.Hard ? Strings.GetString("HARD") :
			difficulty == Difficulty.Extreme ? Strings.GetString("EXTREME") :
			difficulty == Difficulty.Restricted ? Strings.GetString("RESTRICTED") :
			"?";
		var c = Mathf.Lerp(0.2f, 0.7f, Mathf.InverseLerp(4f, 0f, (int)difficulty));
		var scaleColor = new Color(c, c, c, 1f);

		// The background stretches horizontally from almost zero width to full size, while the
		// label and the title each get a typing effect and a distortion effect.
		_anims.Add(tipBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1f), Vector2.one, 0f, 0.4f, Interpolators.EasingType.Linear));
		_anims.Add(tipLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.3f, 0.4f, Interpolators.EasingType.Linear));
		_anims.Add(AnimationPresets.SetupPresetForText(tipLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(0.4f, 0.4f, Interpolators.EasingType.Linear));
		_anims.Add(tipTitle.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.3f, 0.4f, Interpolators.EasingType.Linear));
		_anims.Add(AnimationPresets.SetupPresetForText(tipTitle.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(0.4f, 0.4f, Interpolators.EasingType.Linear));

		_anims.Play();
	}

	/// <summary>
	/// Sets up the button that resolves a suit shortfall, starting it in the Negative style. If a
	/// named costume is equipped, it offers an upgrade. If another named costume is owned, it
	/// offers a swap. Otherwise it opens the store on the first named costume. With no named
	/// costume, it opens the stats upgrade screen.
	/// </summary>
	public void SetupSuitRecommendationResolver(UIMainButton button) {
		button.SetStyle(UIMainButton.Style.Negative);

		if (_mission.needCostumesList.Count > 0) {
			bool needIsOwned = _mission.needCostumesList.Contains(Singleton.playerInfo.costumes.GetEquippedCostume());
			
			if (!needIsOwned) {
				CostumeShopItem shopItem = Singleton.shopData.GetCostumeShopItemByCostume(_mission.needCostumesList.First());
				
				// Find returns the first owned costume in list order, and null means none is
				// owned.
				var boughtCostume = _mission.needCostumesList.Find(c => Singleton.playerInfo.costumes.HasCostume(c));
				if (boughtCostume != null) {
					button.SetStyle(UIMainButton.Style.Swap);
					button.SetText(Strings.GetString("SWAP"));
					button.onClick = () => {
						Singleton.playerInfo.costumes.EquipCostume(boughtCostume);
						// The view is only refreshed when the missions screen is current;
						// elsewhere the swap just equips the costume.
						if (Singleton.nui.screen is MissionsScreen) {
							(Singleton.nui.screen as MissionsScreen).SelectMission(_mission, _difficulty);
						}
					};
				} else {
					button.SetText(Strings.GetString("GO TO STORE"));
					button.onClick = () => Singleton.nui.OpenShopScreen(shopItem.id, Singleton.nui.OpenMissionsScreen);
				}
			} else {
				button.SetText(Strings.GetString("UPGRADE"));
				button.onClick = () => Singleton.nui.OpenUpgradeScreenForCurrentCostume(Singleton.nui.OpenMissionsScreen);
			}
		} else {
			button.SetText(Strings.GetString("UPGRADE"));
			button.onClick = () => Singleton.nui.OpenStatsUpgradeScreen(Singleton.nui.OpenMissionsScreen);
		}
	}
	
	public void SetupPowerRecommendationResolver(UIMainButton button) {
		button.SetText(Strings.GetString("UPGRADE"));
		button.onClick = () => Singleton.nui.OpenUpgradeScreenForCurrentWeapon(Singleton.nui.OpenMissionsScreen);
	}
	
	/// <summary>
	/// Looks for an owned weapon that meets the mission and offers a swap to it, otherwise the
	/// store. A weapon qualifies if it is in needWeaponsList; on story missions, if its tier is 0
	/// or the mission's; on other missions, if its type name matches needWeaponType ignoring case.
	/// Only the type rule compares power, and the other two rules simply replace the current pick.
	/// </summary>
	public void SetupWeaponRecommendationResolver(UIMainButton button) {
		WeaponData weaponForSelect = null;
		foreach (var weaponId in Singleton.playerInfo.weapons.EnumerateWeapons()) {
			WeaponData weapon = null;
			// Ids missing from the weapon data leave weapon null and are skipped.
			Singleton.data.weapons.TryGetValue(weaponId, out weapon);

			if (weapon != null && _mission.needWeaponsList.Contains(weapon.id) ||
				(weapon != null && (weapon.tier == 0 || weapon.tier == _mission.tier) && _mission.IsStory()) ||
			    (weapon != null && weapon.type.ToString().ToLower() == _mission.needWeaponType.ToLower() && !_mission.IsStory() && (weaponForSelect == null || weaponForSelect.power < weapon.power))) {
				weaponForSelect = weapon;
			}
		}

		if (weaponForSelect != null) {
			button.SetStyle(UIMainButton.Style.Swap);
			button.SetText(Strings.GetString("SWAP"));
		} else {
			button.SetStyle(UIMainButton.Style.Negative);
			button.SetText(Strings.GetString("GO TO STORE"));
		}

		// Without a pick, the store route follows the same precedence as Init: the weapon type
		// first, then the weapon list, then the general weapon shop.
		button.onClick = () => {
			if (weaponForSelect != null) {
				Singleton.playerInfo.weapons.EquipWeapon(weaponForSelect.id);
				if (Singleton.nui.screen is MissionsScreen) {
					(Singleton.nui.screen as MissionsScreen).SelectMission(_mission, _difficulty);
				}
			} else if (!string.IsNullOrEmpty(_mission.needWeaponType)) {
				var weaponType = (WeaponData.Type)Enum.Parse(typeof(WeaponData.Type), _mission.needWeaponType);
				Singleton.nui.OpenShopScreenWeapons(weaponType, Singleton.nui.OpenMissionsScreen);
			} else if (_mission.needWeaponsList.Count > 0) {
				var weaponShopItem = Singleton.shopData.GetWeaponShopItemByWeapon(_mission.needWeaponsList[0]);
				// If the first listed weapon has no shop entry, the click does nothing.
				if (weaponShopItem != null)
					Singleton.nui.OpenShopScreen(weaponShopItem.id, Singleton.nui.OpenMissionsScreen);
			} else {
				Singleton.nui.OpenShopScreenWeapons(Singleton.nui.OpenMissionsScreen);
			}
		};
	}
}
