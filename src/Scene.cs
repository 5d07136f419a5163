using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The registry of a game scene: the mission, its characters and destructibles, and the scene's
// services (cameras, effects, projectiles, score, hive). The component sits on one object of every
// game scene; Exists() is false elsewhere. It opens the HUD as soon as it wakes, before the player
// needs it.
public class Scene : MonoBehaviour
{
	public static class Groups
	{
		public static Transform Projectiles
		{
			get { return Util.FindOrCreate("/Projectiles").transform; }
		}
	}

	private static Scene _inst;
	private static readonly List<Character> _chars = new List<Character>();
	private static readonly List<Destructible> _destructibles = new List<Destructible>();

	private Mission _mission;
	private Mission.Hive _hive;
	private MissionScore _score;
	private ProjectileManager _projectileManager;
	private GameCamera _camera;
	private EffectsManager _effectsManager;
	private PostProcessManager _postEffects;

	public static Scene inst
	{
		get
		{
			if (_inst == null)
			{
				_inst = FindObjectOfType<Scene>();
			}
			return _inst;
		}
	}

	public static bool Exists()
	{
		return inst != null;
	}

	void Awake()
	{
		_inst = this;
		if (Singleton.nui.hud == null)
		{
			Singleton.nui.OpenHudScreen();
		}
	}

	void OnDestroy()
	{
		if (_inst == this)
		{
			_inst = null;
			_chars.Clear();
			_destructibles.Clear();
		}
	}

	public void Init()
	{
		if (ProjectileManager)
		{
			ProjectileManager.Init();
		}
	}

	// services

	public static Mission Mission
	{
		get { return Exists() ? (inst._mission ? inst._mission : (inst._mission = FindObjectOfType<Mission>())) : null; }
	}

	public static Mission.Hive Hive
	{
		get { return Exists() ? (inst._hive ? inst._hive : (inst._hive = Util.GetOrAddComponent<Mission.Hive>(inst.gameObject))) : null; }
	}

	public static MissionScore Score
	{
		get { return Exists() ? (inst._score ? inst._score : (inst._score = Util.GetOrAddComponent<MissionScore>(inst.gameObject))) : null; }
	}

	public static ProjectileManager ProjectileManager
	{
		get { return Exists() ? (inst._projectileManager ? inst._projectileManager : (inst._projectileManager = FindObjectOfType<ProjectileManager>())) : null; }
	}

	public static EffectsManager EffectsManager
	{
		get { return Exists() ? (inst._effectsManager ? inst._effectsManager : (inst._effectsManager = Util.GetOrAddComponent<EffectsManager>(inst.gameObject))) : null; }
	}

	// the game camera's controller, on the main camera's object
	public static GameCamera Camera
	{
		get { return Exists() ? (inst._camera ? inst._camera : (inst._camera = FindObjectOfType<GameCamera>())) : null; }
	}

	public static UnityEngine.Camera MainCamera
	{
		get { return Camera ? Camera.GetComponent<UnityEngine.Camera>() : null; }
	}

	public static PostProcessManager PostEffects
	{
		get { return Exists() && MainCamera ? (inst._postEffects ? inst._postEffects : (inst._postEffects = Util.GetOrAddComponent<PostProcessManager>(MainCamera.gameObject))) : null; }
	}

	// characters

	public static Player Player
	{
		get { return _chars.OfType<Player>().FirstOrDefault(); }
	}

	public static List<Character> CharsAll
	{
		get { _chars.RemoveAll(c => c == null); return _chars; }
	}

	// the enemies still alive
	public static List<Character> Enemies
	{
		get { return CharsAll.Where(c => c.IsEnemy() && c.health > 0 && c.IsAlive()).ToList(); }
	}

	public static List<Destructible> Destructibles
	{
		get { _destructibles.RemoveAll(d => d == null); return _destructibles; }
	}

	// The player joins wearing the equipped costume, before its Start applies the costume's
	// passive abilities.
	public static void AddChar(Character character)
	{
		if (!_chars.Contains(character))
		{
			_chars.Add(character);
		}
		Player player = character as Player;
		if (player != null && player.costumeData == null)
		{
			player.costumeData = Singleton.playerInfo.costumes.GetEquippedCostumeData();
		}
	}

	public static void RemoveChar(Character character)
	{
		_chars.Remove(character);
	}

	public static void AddDestructible(Destructible destructible)
	{
		if (!_destructibles.Contains(destructible))
		{
			_destructibles.Add(destructible);
		}
	}

	public static void RemoveDestructible(Destructible destructible)
	{
		_destructibles.Remove(destructible);
	}

	// A living character that can be targeted; escorts ("escort" mod) count only when
	// normalEscortNotLikeNormal is false.
	public static bool FilterChar(Character character, bool normalEscortNotLikeNormal = true)
	{
		return character && character.IsAlive() && (!normalEscortNotLikeNormal || !character.data.HasMod("escort"));
	}
}
