using System;
using System.Collections.Generic;
using System.Globalization;

#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.SoundManager;

// Parent class for all the weapon
public abstract class Weapon : Equippable
{
	public System.Action OnWeaponOverheat;
	public System.Action OnWeaponCooldown;

	public float accuracyMod = 1.0f;
	private bool _useOverheatPFX = false;
	GameObject _overheatPFX;
	GameObject _model;
	Texture2D _modelTexture0;
	Texture2D _modelTexture1;
	Texture2D _modelNormalMap0;
	Texture2D _modelNormalMap1;
	Texture2D _modelTextureGlowMask0;
	Texture2D _modelTextureGlowMask1;
	GameObject _modelInstance;
	List<Material> _glowMaterials = new List<Material> ();

	public float accuracyPostMod = 1.0f;

	List<WeaponModifier> _modifiers = new List<WeaponModifier> ();
	Dictionary<string, CustomModifier> _customModifiers = new Dictionary<string, CustomModifier> ();

	/// <summary>
	/// Adds modificator to current accuracy modifier value(along with accuracyMod provide result which is added to accuracy additive for each party member by PartyHelper)
	/// </summary>
	public float accuracyAdd;

	protected WeaponData ade;

	int _ammo = -1;
	int _totalAmmo = -1;

    Zenmetor.SoundManager.ISoundEffect _shotEffect;
    Zenmetor.SoundManager.ISoundEffect _reloadEffect;
    Zenmetor.SoundManager.ISoundEffect _overheatEffect;

	static Action<Weapon, GameObject> _delegateOnLaunchAmmoObject = delegate(Weapon arg1, GameObject arg2) {
	};

	/// <summary>
	/// Called when ammo is instantiated
	/// </summary>
	public Action <Weapon, GameObject> onLaunchAmmoObject = _delegateOnLaunchAmmoObject;

	protected Weapon()
	{
	}

	public string name
	{
		get
		{
			return ade.name;
		}
	}

	public WeaponData data
	{
		get
		{
			return ade;
		}
	}

	public string upgradeTreeId
	{
		get
		{
			return ade.upgradeTreeId;
		}
	}

	public WeaponData.CartridgeType cartridge
	{
		get
		{
			return ade.cartridge;
		}
	}

	public WeaponData.AmmoType ammunition
	{
		get
		{
			return ammunitionModifier;
		}
	}

	public WeaponData.OperationType operation
	{
		get
		{
			return ade.operation;
		}
	}

	public float reloadingTime
	{
		get
		{
			return ade.reloadingTime * reloadingTimeModifier;
		}
	}

	public float maxAutofireDistance
	{
		get
		{
			return ade.maxAutofireDistance;
		}
	}

	public float criticalMultiplier
	{
		get
		{
			return ade.criticalMultiplier * criticalMultiplierModifier;
		}
	}

	public int numPellets
	{
		get
		{
			return Mathf.RoundToInt(ade.numPellets * numPelletsModifier);
		}
	}

	public float muzzleVelocity
	{
		get
		{
			return ade.muzzleVelocity * muzzleVelocityModifier;
		}
	}

	public int burstNumShots
	{
		get
		{
			return Mathf.RoundToInt(ade.burstNumShots > 0 ? ade.burstNumShots * burstNumShotsModifier : burstNumShotsModifier);
		}
	}

	public float burstRateOfFire
	{
		get
		{
			return ade.burstRateOfFire > 0 ? ade.burstRateOfFire * burstRateOfFireModifier : burstRateOfFireModifier;
		}
	}

	public float rateOfFire
	{
		get
		{
			return ade.rateOfFire * rateOfFireModifier;
		}
	}

	public bool isAutomatic
	{
		get
		{
			return ade.isAutomatic;
		}
	}

	public float damageToHumans
	{
		get
		{
			return ade.damageToHumans * damageToHumansModifier;
		}
	}

	public float damageToCovers
	{
		get
		{
			return ade.damageToCovers * damageToCoversModifier;
		}
	}

	public float damageToRobots
	{
		get
		{
			return ade.damageToRobots * damageToRobotsModifier;
		}
	}

	public bool useOverheatPFX
	{
		get
		{
			return _useOverheatPFX;
		}
		set
		{
			if (value && !_useOverheatPFX && _overheatPFX == null)
			{
				GameObject prefab = Resources.Load("WeaponOverheat") as GameObject;
				_overheatPFX = UnityEngine.Object.Instantiate(prefab) as GameObject;
				_overheatPFX.SetActive(false);
			}

			_useOverheatPFX = value;
		}
	}

	public float shockChance
	{
		get
		{
			return ade.shockChance * shockChanceModifier;
		}
	}

	public float shockDPS
	{
		get
		{
			return ade.shockDPS * shockDPSModifier;
		}
	}

	public float shockDuration
	{
		get
		{
			return ade.shockDuration * shockDurationModifier;
		}
	}

	public GameObject model
	{
		get
		{
			return Util.GetCachedOrLoadFromResourcesOrBundles<GameObject>(ref _model, "Assets/Weapons/Models/Bundles", ade.modelPath);
		}
	}

	public Texture2D modelTexture0
	{
		get
		{
			if (_modelTexture0 == null)
			{
				_modelTexture0 = ade.GetModelTexture(0);
			}
			return _modelTexture0;
		}
	}

	public Texture2D modelTexture1
	{
		get
		{
			if (_modelTexture1 == null)
			{
				_modelTexture1 = ade.GetModelTexture(1);
			}
			return _modelTexture1;
		}
	}

	public Texture2D modelNormalMap0
	{
		get
		{
			if (_modelNormalMap0 == null)
			{
				_modelNormalMap0 = ade.GetModelTextureNormalMap(0);
			}
			return _modelNormalMap0;
		}
	}

	public Texture2D modelNormalMap1
	{
		get
		{
			if (_modelNormalMap1 == null)
			{
				_modelNormalMap1 = ade.GetModelTextureNormalMap(1);
			}
			return _modelNormalMap1;
		}
	}

	public Texture2D modelTextureGlowMask0
	{
		get
		{
			if (_modelTextureGlowMask0 == null)
			{
				_modelTextureGlowMask0 = ade.GetModelTextureGlowMask(0);
			}
			return _modelTextureGlowMask0;
		}
	}

	public Texture2D modelTextureGlowMask1
	{
		get
		{
			if (_modelTextureGlowMask1 == null)
			{
				_modelTextureGlowMask1 = ade.GetModelTextureGlowMask(1);
			}
			return _modelTextureGlowMask1;
		}
	}

	public Color modelGlowColor
	{
		get
		{
			if (ade.modelGlowColor == string.Empty)
			{
				return Color.white;
			}

			string [] rgba = Util.Split(ade.modelGlowColor, new string[] {","});
			if (rgba.Length == 4)
			{
				return new Color((float) Convert.ToDouble(rgba[0], CultureInfo.InvariantCulture), (float) Convert.ToDouble(rgba[1], CultureInfo.InvariantCulture), (float) Convert.ToDouble(rgba[2], CultureInfo.InvariantCulture), (float) Convert.ToDouble(rgba[3], CultureInfo.InvariantCulture));
			}

			Debug.LogWarning("Wrong color defined (" + ade.modelGlowColor + ") for weapon " + ade.modelPath);
			return Color.white;
		}
	}

	public float accuracy
	{
		get
		{
			return (accuracyMod * ade.accuracy + accuracyAdd) * accuracyPostMod * accuracyModifier;
		}
	}

	public float accuracyRunning
	{
		get
		{
			return accuracy;
		}
	}

	public IShooter owner
	{
		get; private set;
	}

	public void SetOwner(IShooter shooter)
	{
		owner = shooter;
	}

	#region common methods
	public virtual Weapon Init(WeaponData data)
	{
		ade = data;
		ade.RefreshUpgrades();
		UpdateModifiers();
		_ammo = GetAmmoClipSize();
		_totalAmmo = GetMaxAmmo();

		if (ade.shotSound != string.Empty)
		{
            _shotEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(ade.shotSound);
		}

		if (ade.reloadingSound != string.Empty)
		{
            _reloadEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(ade.reloadingSound);
		}

		return this;
	}

	public virtual GameObject InstantiateModel()
	{
		_modelInstance = GameObjectCache.Instantiate(model);
		foreach (Renderer ren in _modelInstance.GetComponentsInChildren<Renderer>())
		{
			// Assume that name of weapon-model mesh has to have 'weapon1' or 'weapon2' suffix
			if (Util.FindTransformUpwards(ren.transform, "weapon1"))
			{
				if (modelTexture0)
				{
					ren.material.SetTexture("_MainTex", modelTexture0);
				}
				if (modelNormalMap0)
				{
					ren.material.SetTexture("_BumpMap", modelNormalMap0);
				}
				if (modelTextureGlowMask0)
				{
					Material material = new Material(Resources.Load("Shaders/CKZ2-Alpha-Additive") as Shader);
					material.mainTexture = modelTextureGlowMask0;
					material.SetColor("_Color", modelGlowColor);
					Singleton.visual.AddMaterial(ren, material);
					_glowMaterials.Add(material);
				}
			}
			else if (Util.FindTransformUpwards(ren.transform, "weapon2"))
			{
				if (modelTexture1)
				{
					ren.material.SetTexture("_MainTex", modelTexture1);
				}
				if (modelNormalMap1)
				{
					ren.material.SetTexture("_BumpMap", modelNormalMap1);
				}
				if (modelTextureGlowMask1)
				{
					Material material = new Material(Resources.Load("Shaders/CKZ2-Alpha-Additive") as Shader);
					material.mainTexture = modelTextureGlowMask1;
					material.SetColor("_Color", modelGlowColor);
					Singleton.visual.AddMaterial(ren, material);
					_glowMaterials.Add(material);
				}
			}

			ren.material.SetFloat("_BluedFactor", data.bluedFactor);
		}
		return _modelInstance;
	}

	#region modifiers
	public WeaponData.AmmoType ammunitionModifier { get; private set; }
	public float reloadingTimeModifier { get; private set; }
	public float criticalMultiplierModifier { get; private set; }
	public float accuracyModifier { get; private set; }
	public float numPelletsModifier { get; private set; }
	public float muzzleVelocityModifier { get; private set; }
	public float damageToHumansModifier { get; private set; }
	public float damageToCoversModifier { get; private set; }
	public float damageToRobotsModifier { get; private set; }
	public float shockChanceModifier { get; private set; }
	public float shockDPSModifier { get; private set; }
	public float shockDurationModifier { get; private set; }
	public float rateOfFireModifier { get; private set; }
	public float burstNumShotsModifier { get; private set; }
	public float burstRateOfFireModifier { get; private set; }
	public float maxAmmoModifier { get; private set; }
	public float ammoClipModifier { get; private set; }
	public float heatReduceSpeedModifier { get; private set; }
	public float heatPerShotModifier { get; private set; }
	public ISoundEffect shotEffect { get; private set; }
	public ISoundEffect reloadEffect { get; private set; }

	public WeaponModifier GetModifier<T>() where T : WeaponModifier
	{
		foreach(var modifier in _modifiers) if (modifier is T) return modifier;
		return null;
	}

	public void OnModifierAdd(WeaponModifier modifier)
	{
		_modifiers.Add(modifier);
	}

	public void OnModifierDestroy(WeaponModifier modifier)
	{
		_modifiers.Remove(modifier);
	}

	private void UpdateModifiers()
	{
		ammunitionModifier = ade.ammunition;
		reloadingTimeModifier = 1.0f;
		criticalMultiplierModifier = 1.0f;
		accuracyModifier = 1.0f;
		numPelletsModifier = 1.0f;
		muzzleVelocityModifier = 1.0f;
		damageToHumansModifier = 1.0f;
		damageToCoversModifier = 1.0f;
		damageToRobotsModifier = 1.0f;
		shockChanceModifier = 1.0f;
		shockDPSModifier = 1.0f;
		shockDurationModifier = 1.0f;
		rateOfFireModifier = 1.0f;
		burstNumShotsModifier = 1.0f;
		burstRateOfFireModifier = 1.0f;
		maxAmmoModifier = 1.0f;
		ammoClipModifier = 1.0f;
		heatReduceSpeedModifier = 1.0f;
		heatPerShotModifier = 1.0f;
		shotEffect = _shotEffect;
		reloadEffect = _reloadEffect;

		if (_modifiers.Count > 0 )
		{
			foreach(WeaponModifier modifier in _modifiers)
			{
				if (modifier.GetAmmunitionModifier().HasValue && modifier.CanOverrideAmmunition(ammunitionModifier))
				{
					ammunitionModifier = modifier.GetAmmunitionModifier().Value;
				}
				if (modifier.GetShotEffect() != null)
				{
					shotEffect = modifier.GetShotEffect();
				}

				reloadingTimeModifier *= modifier.GetReloadingTimeModifier();
				criticalMultiplierModifier *= modifier.GetCriticalMultiplierModifier();
				accuracyModifier *= modifier.GetAccuracyModifier();
				numPelletsModifier *= modifier.GetNumPelletsModifier();
				muzzleVelocityModifier *= modifier.GetMuzzleVelocityModifier();
				damageToHumansModifier *= modifier.GetDamageToHumansModifier();
				damageToCoversModifier *= modifier.GetDamageToCoversModifier();
				damageToRobotsModifier *= modifier.GetDamageToRobotsModifier();
				shockChanceModifier *= modifier.GetShockChanceModifier();
				shockDPSModifier *= modifier.GetShockDPSModifier();
				shockDurationModifier *= modifier.GetShockDurationModifier();
				rateOfFireModifier *= modifier.GetRateOfFireModifier();
				burstNumShotsModifier *= modifier.GetBurstNumShotsModifier();
				burstRateOfFireModifier *= modifier.GetBurstRateOfFireModifier();
				maxAmmoModifier *= modifier.GetMaxAmmoModifier();
				ammoClipModifier *= modifier.GetAmmoClipModifier();
				heatReduceSpeedModifier *= modifier.GetHeatReduceSpeedModifier();
				heatPerShotModifier *= modifier.GetHeatPerShotModifier();
			}
		}
	}

	public void SwitchCustomModifier(string modifierName, bool enable)
	{
		CustomModifier mod;
		_customModifiers.TryGetValue(modifierName, out mod);

		if (mod == null && enable)
		{
			mod = gameObject.AddComponent<CustomModifier>();
			mod.Init(modifierName);

			_customModifiers.Add(modifierName, mod);
		}
		else if (mod && !enable)
		{
			mod.Release();
			_customModifiers.Remove(modifierName);
		}

		UpdateModifiers();
	}

	#endregion

	public virtual void OnDraw()
	{
	}

	public virtual void OnHide()
	{
	}

	public virtual void SetupModel(GameObject model1, GameObject model2)
	{
	}

	public virtual void OnReloadBegins()
	{
	}

	public virtual void OnReloadCycle()
	{
	}

	// Called when whole clip was reloaded
	public virtual void OnReloadCompleted()
	{
		if (GetMaxAmmo() > 0)
		{
			_totalAmmo += _ammo;
			_ammo = GetAmmoClipSize() <= _totalAmmo ? GetAmmoClipSize() : _totalAmmo;
			_totalAmmo -= _ammo;
		}
		else
		{
			_ammo = GetAmmoClipSize();
		}
	}

	// Force resets all weapon animation
	public virtual void ResetAnimations()
	{
	}

	public virtual int GetMaxAmmo()
	{
		if (GetAmmoClipSize() < 0)
		{
			return -1;
		}

		return Mathf.Max(Mathf.RoundToInt(ade.maxAmmo * maxAmmoModifier), -1);
	}

	public virtual int GetAmmoInBackpack()
	{
		return _totalAmmo;
	}

	public virtual void AddTotalAmmo(int ammo)
	{
		if (GetMaxAmmo() < 0)
		{
			return;
		}

		_totalAmmo = Mathf.Min(_totalAmmo + ammo, GetMaxAmmo());
	}

	public virtual int GetAmmoInClip()
	{
		return _ammo;
	}

	public bool IsAmmoInfinite()
	{
		return ade.ammoClip < 0 || ade.maxAmmo < 0;
	}

	public virtual int GetAmmoClipSize()
	{
		return Mathf.Max(Mathf.RoundToInt(ade.ammoClip * ammoClipModifier), -1);
	}

	public virtual void AddAmmo(int ammo)
	{
		if (GetAmmoClipSize() < 0)
		{
			return;
		}

		_ammo = Mathf.Min(_ammo + ammo, GetAmmoClipSize());
	}

	protected virtual void SpentAmmo(int ammo)
	{
		if (!IsAmmoInfinite())
		{
			_ammo = Mathf.Max(0, _ammo - ammo);
		}
	}

	public bool IsAmmoEmpty()
	{
		return !IsAmmoInfinite() && GetAmmoInBackpack() == 0 && GetTotalAmmo() == 0;
	}

	public int GetTotalAmmo()
	{
		return GetAmmoInBackpack() + GetAmmoInClip();
	}

	public int GetTotalAmmoMax()
	{
		return GetMaxAmmo() + GetAmmoClipSize();
	}

	public float GetAmmoLeftPercent()
	{
		return (float)GetTotalAmmo() / (float)GetTotalAmmoMax() * 100.0f;
	}

	protected void AddHeat(int shots)
	{
		_heatFactor += ade.heatPerShot * heatPerShotModifier * shots;
		if (_heatFactor > 1)
		{
			_isOverheat = true;
			_heatFactor = 1;

			if (owner is Player)
			{
                if (_overheatEffect == null)
                {
                    _overheatEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("rbc_overheat_weapon");
                }

                if (_overheatEffect != null)
                {
                    _overheatEffect.Play();
                }

				if (OnWeaponOverheat != null) OnWeaponOverheat();
			}
		}
	}

	public void UpdateOverheat()
	{
		float dT = Time.time - _heatPrevUpdateTime;
		_heatFactor = Mathf.MoveTowards(_heatFactor, 0, dT * GetHeatReduceSpeed());
		_heatPrevUpdateTime = Time.time;

		if (_heatFactor <= 0.0f)
		{
			if (_isOverheat && OnWeaponCooldown != null) OnWeaponCooldown();
			_isOverheat = false;
		}

		// update glow
		foreach(Material mat in _glowMaterials)
		{
			mat.SetFloat ("_AlphaIntensity", 1);
			mat.SetFloat ("_GlowIntensity", Mathf.Pow(_heatFactor, 0.5f));
		}
	}

	private float GetHeatReduceSpeed()
	{
		float heatReduceSpeed = (_isOverheat ? ade.heatReduceSpeedOverheat : ade.heatReduceSpeedUsual) * heatReduceSpeedModifier;
		if (owner.IsInCover())
		{
			heatReduceSpeed *= ade.heatReduceSpeedInCoverMultiplier;
		}
		return heatReduceSpeed;
	}

	public float GetOverheatReduceTimeLeft()
	{
		return _heatFactor / GetHeatReduceSpeed();
	}

	public float GetHeatFactor()
	{
		return _heatFactor;
	}

	public bool IsOverheat()
	{
		return _isOverheat;
	}
	#endregion

	#region virtual methods
	public virtual bool IsExplosive()
	{
		return false;
	}

	public virtual float GetSpreadAngle()
	{
		return 1.0f;
	}
	public virtual float GetRateOfFire()
	{
		return ade.rateOfFire * rateOfFireModifier;
	}
	public virtual float GetTimeToNextShot()
	{
		return 0.0f;
	}
	public virtual float GetExplosionRadius()
	{
		return 0.0F;
	}
	#endregion

	private float _heatFactor;
	private float _heatPrevUpdateTime;
	private bool _isOverheat;

	public bool IsShooting()
	{
		return CanShoot() && IsTriggered();
	}

	public virtual bool CanShoot()
	{
		return false;
	}

	public virtual bool IsTriggered()
	{
		return false;
	}

	public virtual Transform GetMuzzle(int barrelID)
	{
		return transform;
	}

	public bool IsUpgradeComplete(string nodeId)
	{
		var upgradeTree = Singleton.data.upgradeTrees[upgradeTreeId];
		UpgradeTreeData.NodeData node = upgradeTree.GetNode(nodeId);
		return node != null && node.IsCompleted(name);
	}

	protected virtual void OnDestroy()
	{
        if (_shotEffect != null)
        {
            _shotEffect.Dispose();
        }
        
        if (_reloadEffect != null)
        {
            _reloadEffect.Dispose();
        }

        if (_overheatEffect != null)
        {
            _overheatEffect.Dispose();
        }

        if (_overheatPFX != null)
        {
            Destroy(_overheatPFX);
        }
	}

	protected virtual void Update()
	{
		UpdateModifiers();
		UpdateOverheat();
	}
}
