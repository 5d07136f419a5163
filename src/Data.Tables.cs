using UnityEngine;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

/// <summary>
/// The game's data tables. Each table is an XML file Resources/Data/&lt;table&gt;.xml whose root holds
/// one element per row; the row's attributes set the public fields of the same name, a field left
/// out keeps its initializer and a string left out reads as empty. The element name picks a row
/// class when it names one (weapons: FirearmData, LauncherData), any other name gives the table's
/// own class. Rows are keyed by id in file order, and each row's Process runs after its table is
/// read, the option tables first.
/// </summary>
public class Data : MonoBehaviour {
	public Dictionary<string, MissionData> missions;
	public Dictionary<string, WeaponData> weapons;
	public Dictionary<string, CostumeData> costumes;
	public Dictionary<string, EnemyData> enemies;
	public Dictionary<string, ColorData> colors;
	public Dictionary<string, LoadingTipData> loadingTips;
	public Dictionary<string, UpgradeTreeData> upgradeTrees;
	public Dictionary<string, ShopPackData> ftbPacks;
	public Dictionary<string, BreakthroughChancesText> breakthroughText;
	public Dictionary<string, CVAPlacementData> cvaPlacements;
	public Dictionary<string, BossData> bosses;
	public Dictionary<string, WaveData> waves;
	public Dictionary<string, DailyDiscountData> dailyDiscounts;
	public Dictionary<string, BoxData> boxes;

	public CommonData common { get; private set; }
	public MGMCodesData mgmCodes { get; private set; }
	/// <summary>
	/// The first event that has not finished, or the last one when all have.
	/// </summary>
	public EventData missionEvent { get; private set; }
	/// <summary>
	/// The player's completed stats nodes, summed; refreshed with every completed upgrade.
	/// </summary>
	public UpgradeTreeData.StatNodeData statsUpgradeSumNode { get; private set; }

	/// <summary>
	/// Set when new content has arrived; the tables are read again on the next level load.
	/// </summary>
	public bool reloadRecommended { get; set; }

	public int maxLevel { get; private set; }
	public int maxXP { get; private set; }
	public int tierMin { get; private set; }
	public int tierMax { get; private set; }
	public int storyMissionsCount { get; private set; }

	Dictionary<int, LevelData> _levels;

	public void Init(Events gameEvents) {
		gameEvents.onUpgradeCompleted += (entityId, upgrade) => RefreshUpgrades(entityId);
		Load();
	}

	/// <summary>
	/// Runs once the player's save exists: applies the player's upgrades to the rows.
	/// </summary>
	public void PostInit() {
		RefreshUpgrades(null);
	}

	/// <summary>
	/// Reads every table again, for a save that was replaced; the caller refreshes the upgrades.
	/// </summary>
	public void Reload_Android() {
		Load();
	}

	void OnLevelWasLoaded(int level) {
		if (reloadRecommended) {
			reloadRecommended = false;
			Load();
			Singleton.playerInfo.CheckSavePersistence();
			RefreshUpgrades(null);
		}
	}

	/// <summary>
	/// Applies the completed upgrades of one weapon or costume, or of all of them for null, and
	/// sums the stats tree again.
	/// </summary>
	public void RefreshUpgrades(string entityId) {
		foreach (WeaponData weapon in weapons.Values) {
			if (entityId == null || entityId == weapon.id) weapon.RefreshUpgrades();
		}
		foreach (CostumeData costume in costumes.Values) {
			if (entityId == null || entityId == costume.id) costume.RefreshUpgrades();
		}
		statsUpgradeSumNode = Singleton.playerInfo.upgrades.GetSummaryStatsUpgrade();
	}

	public static MissionData Mission(string id) {
		MissionData mission;
		Singleton.data.missions.TryGetValue(id, out mission);
		return mission;
	}

	public IEnumerable<MissionData> MissionsOfClass(string missionClass) {
		return missions.Values.Where(m => m.missionClass == missionClass);
	}

	/// <summary>
	/// Tier -1 gives the missions of every tier.
	/// </summary>
	public IEnumerable<MissionData> MissionsOfClassTier(string missionClass, int tier) {
		return MissionsOfClass(missionClass).Where(m => tier == -1 || m.tier == tier);
	}

	public LevelData GetLevelData(int level) {
		return _levels[level];
	}

	public LevelData GetCurrentLevelData() {
		return GetLevelData(Singleton.playerInfo.stats.level);
	}

	void Load() {
		Load<MissionOption>("missionOptions");
		Load<EnemyOption>("enemyOptions");
		missions = Load<MissionData>("missions");
		weapons = Load<WeaponData>("weapons");
		costumes = Load<CostumeData>("costumes");
		enemies = Load<EnemyData>("enemies");
		colors = Load<ColorData>("colors");
		loadingTips = Load<LoadingTipData>("loadingTips");
		ftbPacks = Load<ShopPackData>("ftbPacks");
		breakthroughText = Load<BreakthroughChancesText>("breakthroughText");
		cvaPlacements = Load<CVAPlacementData>("cvaPlacements");
		bosses = Load<BossData>("bosses");
		waves = Load<WaveData>("waves");
		dailyDiscounts = Load<DailyDiscountData>("dailyDiscounts");
		boxes = Load<BoxData>("boxes");
		var events = Load<EventData>("events");
		common = Load<CommonData>("common").Values.First();
		mgmCodes = Load<MGMCodesData>("mgmCodes").Values.First();

		missionEvent = events.Values.FirstOrDefault(e => !e.IsFinished()) ?? events.Values.LastOrDefault();

		_levels = Load<LevelData>("levels").Values.ToDictionary(l => l.level);
		maxLevel = _levels.Keys.Max();
		maxXP = _levels.Values.Where(l => l.level > 0 && l.level < maxLevel).Sum(l => l.nextLevelXP);

		var story = MissionsOfClass("story").ToList();
		storyMissionsCount = story.Count;
		tierMin = story.Min(m => m.tier);
		tierMax = story.Max(m => m.tier);

		upgradeTrees = new Dictionary<string, UpgradeTreeData>();
		IEnumerable<UpgradeTreeData.NodeData> nodes = Load<UpgradeTreeData.WeaponNodeData>("weaponNodes").Values.Cast<UpgradeTreeData.NodeData>()
			.Concat(Load<UpgradeTreeData.StatNodeData>("statNodes").Values)
			.Concat(Load<UpgradeTreeData.CostumeNodeData>("costumeNodes").Values);
		foreach (UpgradeTreeData.NodeData node in nodes) {
			UpgradeTreeData tree;
			if (!upgradeTrees.TryGetValue(node.treeId, out tree)) {
				upgradeTrees[node.treeId] = tree = new UpgradeTreeData(node.treeId);
			}
			tree.AddNode(node);
		}
		foreach (UpgradeTreeData tree in upgradeTrees.Values) {
			tree.Build();
		}
		statsUpgradeSumNode = new UpgradeTreeData.StatNodeData();
	}

	static Dictionary<string, T> Load<T>(string table) where T : BaseData {
		var result = new Dictionary<string, T>();
		TextAsset asset = Resources.Load<TextAsset>("Data/" + table);
		if (asset == null) {
			Debug.LogError("Data table not found: " + table);
			return result;
		}
		foreach (XElement element in XDocument.Parse(asset.text).Root.Elements()) {
			Type type = typeof(T).Assembly.GetType(element.Name.LocalName);
			if (type == null || !typeof(T).IsAssignableFrom(type)) {
				type = typeof(T);
			}
			T row = (T)Activator.CreateInstance(type);
			foreach (XAttribute attribute in element.Attributes()) {
				FieldInfo field = type.GetField(attribute.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
				if (field == null) {
					Debug.LogError("Data table " + table + ": unknown field " + attribute.Name.LocalName);
				} else if (attribute.Value != string.Empty) {
					field.SetValue(row, ParseValue(attribute.Value, field.FieldType));
				}
			}
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				if (field.FieldType == typeof(string) && field.GetValue(row) == null) {
					field.SetValue(row, string.Empty);
				}
			}
			result.Add(row.id, row);
		}
		foreach (T row in result.Values) {
			row.Process();
		}
		return result;
	}

	/// <summary>
	/// Reads a value written in a data file, with the invariant culture: numbers, "true"/"1" for
	/// booleans, enum names in any case, UTC dates, time spans, and nullable forms of these.
	/// </summary>
	public static object ParseValue(string text, Type type) {
		type = Nullable.GetUnderlyingType(type) ?? type;
		if (type == typeof(string)) return text;
		if (type.IsEnum) return Enum.Parse(type, text, true);
		if (type == typeof(bool)) return text == "1" || text.ToLowerInvariant() == "true";
		if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
		if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
		return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}
}
