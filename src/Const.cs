using UnityEngine;

/// <summary>
/// Shared constants: physics layers and masks, and the names of the files kept in the data folder.
/// </summary>
public class Const : MonoBehaviour
{
	public const string SaveFileName = "save.xml";
	public const string SettingsFileName = "settings.xml";

	public const int LayerDefault = 0;
	public const int LayerTransparentFX = 1;
	public const int LayerGui = 8;
	public const int LayerGui3d = 9;
	public const int LayerHitable = 10;
	public const int LayerRagdoll = 11;
	public const int LayerDynamic = 12;
	public const int LayerAntiProjectile = 13;
	public const int LayerObstacle = 14;

	// Obstacles are what blocks sight and covers: the static level and the moving props.
	public const int MaskObstacles = (1 << LayerDefault) | (1 << LayerDynamic) | (1 << LayerObstacle);
	public const int MaskAllHitable = (1 << LayerHitable) | (1 << LayerRagdoll);
	public const int MaskHitByProjectile = MaskObstacles | MaskAllHitable | (1 << LayerAntiProjectile);
	// Player shots pass through the anti-projectile shields that only stop enemy fire.
	public const int MaskHitByPlayerProjectile = MaskObstacles | MaskAllHitable;
}
