/*
 * Holds player options in a serializable SavedData object and exposes them through properties,
 * most of whose setters raise onSettingsChanged. Awake loads the XML file, writes it straight
 * back, and then hooks UpdateVolume to the event so volume changes reach the sound manager at
 * once. Other changes are kept only in memory until Save is called. Several control options are
 * not stored values at all; they are derived from AlternativeControls or return fixed results.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Zenmetor.Localization;
using UnityEngine;
using Zenmetor.Plugins.AStats;
using Zenmetor.SoundManager;

public class Settings : MonoBehaviourExt
{
    public class SavedData
    {
        public bool MiniZombieControls;
        /// <summary>
        /// Ignored by the serializer, so Save does not write it and each load leaves it at its
        /// initializer, true.
        /// </summary>
        [XmlIgnore]
        public bool AlternativeControls = true;
        public bool InvertYAxis;
        public bool TapToCover;
        public bool HoldToCover;
        public bool AutoFire;
        public bool AutoRotate;
        public bool SwipeToChangeCover;
        public bool AutoChangeCovers;
        public bool AutoSnap;
        public bool TwoZonesControls;
        public bool MaintainSignIn;
        public string MainLocale;
        public float Sensitivity = 1f;
        public float SoundVolume = 1f;
        public float MusicVolume = 0.5f;
        public bool Notifications = true;
        public float FireStateFov = 30f;
        public bool LimitedActivePauseTime = true;
    }

    public float Sensitivity
    {
        get { return _data.Sensitivity; }
        // Unlike the other stored options, this setter does not raise onSettingsChanged.
        set { _data.Sensitivity = value; }
    }

    public float SoundVolume 
    { 
        get { return _data.SoundVolume; }

        set 
        {
            _data.SoundVolume = value;
            onSettingsChanged();
        } 
    }

    public float MusicVolume
    {
        get { return _data.MusicVolume; }

        set
        {
            _data.MusicVolume = value;
            onSettingsChanged();
        }
    }

    /// <summary>
    /// Starts with an empty handler so the setters can invoke it without a null check.
    /// </summary>
    public event Action onSettingsChanged = delegate { };

    public bool Notifications
    {
        get { return _data.Notifications; }

        set
        {
            _data.Notifications = value;
            // Besides storing the flag, this applies it to the notification manager and logs the
            // change to two analytics services before raising the event.
            ANotificationManager.SetEnabled(value);

            const string notificationSettingChanged = "NOTIFICATION_SETTING_CHANGED";
            Kontagent.LogEvent(notificationSettingChanged);
            AStats.Nanigans.LogEvent(notificationSettingChanged, string.Empty);

            onSettingsChanged();
        }
    }
    

	public float FireStateFov
	{
		get { return _data.FireStateFov; }
		set { 
			_data.FireStateFov = value; 
			onSettingsChanged();			
		}
	}

	public bool InvertYAxis
	{
		get { return _data.InvertYAxis; }
		set
		{
			_data.InvertYAxis = value;
			onSettingsChanged();
		}
	}

    /// <summary>
    /// TapToCover and AutoSnap are the negation of AlternativeControls, while HoldToCover, AutoFire
    /// and TwoZonesControls equal it; these getters do not read the stored fields of the same
    /// names.
    /// </summary>
    public bool TapToCover
    {
        get { return !_data.AlternativeControls; }
    }

    public bool HoldToCover
    {
        get { return _data.AlternativeControls; }
    }

    public bool AutoFire
    {
        get { return _data.AlternativeControls; }
    }

    public bool AutoRotate
    {
        // Reports true only while hold-to-cover is active, whatever the stored value.
        get { return _data.AutoRotate && HoldToCover; }
        set 
        { 
            _data.AutoRotate = value; 
            onSettingsChanged();
        }
    }

    public bool SwipeToChangeCover
    {
        get
        {
            return false;
        }
    }

    public bool AutoChangeCovers
    {
        get { return _data.AutoChangeCovers; }

        set
        {
            _data.AutoChangeCovers = value;
            onSettingsChanged();
        }
    }

    public bool HoldToUseActivePause
    {
        get
        {
            return false;
        }
    }

    public bool LimitedActivePauseTime
    {
        get
        {
            return true;
        }
    }

    public bool SwipeBlocksInput;

    public bool AlternativeControls
    {
        get
        {
            return _data.AlternativeControls;
        }
        set
        {
            _data.AlternativeControls = value;
            onSettingsChanged();
        }
    }

    public bool AutoSnap 
    {
		get 
		{ 
			return !AlternativeControls; 
		}
    }

    public bool TwoZonesControls
    {
        get
        {
            return AlternativeControls;
        }
    }

    public bool InvulnerablePlayer;
    public int ZombieSkinQuality;
    public bool ZombieAnimations = true;
    public bool ZombieRender = true;
    public bool ZombieUpdate = true;

    private SavedData _data = new SavedData();

	/// <summary>
	/// Makes 1 neutral: above 1 each extra unit adds 4, so 1.5 gives 3; below 1 a reciprocal
	/// shrinks the value, so 0.5 gives 1/3 and 0 gives 0.2.
	/// </summary>
	public float GetCameraSensitivity()
    {
        var sensitivity = _data.Sensitivity;
		return 
            sensitivity > 1f 
            ? (1 + (sensitivity-1) * 4f) 
            : (1 / (1 + (1-sensitivity) * 4f));
    }

    public float DragFilterDamping = 0.32f;
    public float DragFilterStart = 0.25f;

    public bool MaintainSignIn
    {
        get
        {
            return _data.MaintainSignIn;
        }
        set
        {
            _data.MaintainSignIn = value;
            onSettingsChanged();
        }
    }

    public string MainLocale
    {
        get
        {
            // Filled from the current locale the first time it is found empty, and kept in the
            // data so a later Save stores it.
            if (string.IsNullOrEmpty(_data.MainLocale))
            {
                _data.MainLocale = Strings.Locale;
            }
            return _data.MainLocale;
        }
    }

    private void Load()
    {
        try
        {
            var path = Path.Combine(StorageManager.PersistentDataPath, Const.SettingsFileName);
            // Any exception while reading leaves the existing defaults in place and skips applying
            // the notification state.
            _data = (SavedData)StorageManager.ReadXmlFromLocation(path, _data.GetType());
            ANotificationManager.SetEnabled(_data.Notifications);
        }
        catch (Exception)
        {
        }
    }

    public void Save()
    {
        StorageManager.WriteXml(Const.SettingsFileName, _data);
    }

    void Awake()
    {
        LogTo("Other.Settings");

        Load();
        // Saving straight after loading writes the data out even when the read failed, using the
        // default values.
        Save();
		
		onSettingsChanged += UpdateVolume;
		// Called once directly so the starting volumes reach the sound manager without waiting for
		// a change.
		UpdateVolume();
    }
	
	void UpdateVolume()
	{
		// Skipped while there is no sound manager; the values are pushed again on the next change.
		if (SoundManager.Instance != null)
		{
			SoundManager.Instance.VolumeSounds = SoundVolume;
			SoundManager.Instance.VolumeMusic = MusicVolume;
		}
	}
}
