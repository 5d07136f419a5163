/*
 * Unity component that owns the player's whole save: one SaveData root with one section per area,
 * each reached through its controller. Awake loads the XML file and falls back to a fresh profile
 * when it is missing, unreadable or older than SaveVersion. It then asks for a save and refreshes
 * the mission pool. Each Update advances stats and, with auto save on, upgrades. It then writes to
 * cloud and local storage when a save was asked for or, with auto save on, any controller reports
 * changes.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;

public class PlayerInfo : MonoBehaviourExt
{
    /// <summary>
    /// Files with a lower version are discarded on load and replaced by a new profile.
    /// </summary>
    const int SaveVersion = 2;

    public class SaveData
    {
        [XmlAttribute]
        public int version = SaveVersion;
        public AbilitiesSave abilities = new AbilitiesSave();
        public StatsSave stats = new StatsSave();
        public MissionsSave missions = new MissionsSave();
        public WeaponsSave weapons = new WeaponsSave();
        public CostumesSave costumes = new CostumesSave();
        public ConsumablesSave consumables = new ConsumablesSave();
        public MGMCodesSave mgmCodes = new MGMCodesSave();
        public UpgradesSave upgrades = new UpgradesSave();
        public StatisticsSave statistics = new StatisticsSave();
    }

    public bool autoSaveEnabled { get; set; }

    private SaveData _save;
    private bool _forcedSave;

    public AbilitiesSave.Controller abilities { get { return _save.abilities.controller; } }
    public StatsSave.Controller stats { get { return _save.stats.controller; } }
    public MissionsSave.Controller missions { get { return _save.missions.controller; } }
    public WeaponsSave.Controller weapons { get { return _save.weapons.controller; } }
    public CostumesSave.Controller costumes { get { return _save.costumes.controller; } }
    public ConsumablesSave.Controller consumables { get { return _save.consumables.controller; } }
    public MGMCodesSave.Controller mgmCodes { get { return _save.mgmCodes.controller; } }
    public UpgradesSave.Controller upgrades { get { return _save.upgrades.controller; } }
    public StatisticsSave.Controller statistics { get { return _save.statistics.controller; } }

    /// <summary>
    /// The non-short-circuit | runs every CheckFlush each time, so none is skipped after an earlier
    /// one returns true.
    /// </summary>
    bool CheckFlushAll()
    {
        return
            abilities.CheckFlush() |
            stats.CheckFlush() |
            missions.CheckFlush() |
            weapons.CheckFlush() |
            costumes.CheckFlush() |
            consumables.CheckFlush() |
            mgmCodes.CheckFlush() |
            upgrades.CheckFlush() |
            statistics.CheckFlush();
    }

    /// <summary>
    /// Only sets a flag; the write happens on the next Update.
    /// </summary>
    public void Save()
    {
        _forcedSave = true;
    }

    public void ReloadSave()
    {
        LoadImpl();
    }
    
    /// <summary>
    /// Hands over the live save object, not a copy.
    /// </summary>
    public CloudStorageManager.CloudSaveData GetCloudSaveData()
    {
        CloudStorageManager.CloudSaveData cloudSaveData;
        cloudSaveData.playerSaveData = _save;
        return cloudSaveData;
    }

    /// <summary>
    /// The save requested here writes the loaded or new profile on the first Update; Refresh then
    /// adjusts the mission pool to the loaded state.
    /// </summary>
    void Awake()
    {
        autoSaveEnabled = false;
        LogTo("Player.PlayerInfo");
        LoadImpl();
        Save();
        missions.Refresh();
    }

    void Update()
    {
        stats.Update();

        if (autoSaveEnabled)
            upgrades.Update(false);

        // With auto save off, only an explicit Save call writes; controller changes wait.
        var save = autoSaveEnabled && CheckFlushAll();
        if (_forcedSave || save)
        {
            SaveImpl();
            _forcedSave = false;
        }
    }

    /// <summary>
    /// Deletes the local save file, then reloads scene 0.
    /// </summary>
    public void ResetProgress()
    {
        File.Delete(Path.Combine(StorageManager.PersistentDataPath, Const.SaveFileName));
        Application.LoadLevel(0);
    }

    void FirstStart()
    {
        // The controllers read and write this new root, so it must exist before the starting
        // grants below.
        _save = new SaveData();

        var commonData = Singleton.data.common;
        stats.EarnMoney("hard", commonData.startHard, "Completed Robocop Tutorial", string.Empty, "CREDIT_NEW_PLAYER_CURRENCY");
        stats.EarnMoney("soft", commonData.startSoft, string.Empty, string.Empty, "CREDIT_GC_PURCHASE");
        stats.xp = 1;
        stats.EarnRP(commonData.startRp, string.Empty, string.Empty);
        stats.tutorialSCReward = commonData.tutorialSCReward;
        weapons.AddWeapon(commonData.startWeapon);
        weapons.EquipWeapon(commonData.startWeapon);
        missions.Refresh();
        stats.FulfillEnergy();
        consumables.AddConsumable("pointShooting", 1);
        consumables.AddConsumable("scan", 1);
        consumables.AddConsumable("medkit", commonData.startMedkits);
        consumables.AddConsumable("drone", commonData.startDrones);
        consumables.AddConsumable("revive", 1);
        consumables.AddConsumable("armor", 1);
		App.FirstGameLaunch = true;
        Save();
    }

    /// <summary>
    /// A read that throws, or a version below SaveVersion, leads to FirstStart; caches are reset
    /// after either path.
    /// </summary>
    void LoadImpl()
    {
        var hasSave = true;
        try
        {
            _save = (SaveData)StorageManager.ReadXml(Const.SaveFileName, typeof(SaveData));
        }
        catch (System.Exception)
        {
            hasSave = false;
        }
        // Invalid version, throw it away - we're doing a hard switch when we're making save format changes
        if (_save != null && _save.version < SaveVersion)
        {
            hasSave = false;
        }

        if (!hasSave)
        {
            FirstStart();
        }

        CheckSavePersistence();
    }

    void SaveImpl()
    {
        // Locked on the save root so the cloud upload and the file write see the same state.
        lock (_save)
        {
            Singleton.cloudStorage.SaveToCloud(GetCloudSaveData(), false);
            StorageManager.WriteXml(Const.SaveFileName, _save);
        }
    }

    /// <summary>
    /// Resets derived state kept by controllers so it matches the save just loaded.
    /// </summary>
    public void CheckSavePersistence()
    {
        stats.CheckPersistence();
        weapons.CheckPersistence();
        costumes.CheckPersistence();
        upgrades.CheckPersistance();
        consumables.CheckSavePersistence();
        missions.CheckPersistence();
    }
}
