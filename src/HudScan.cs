using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The scan mode of the HUD, switched by the scan button: while it is on, an enemy under the sight
// is scanned (a tank's weak spot then takes damageModifier times the damage). A scan lasts duration
// seconds plus the stats tree's scan upgrades, then the mode switches off. The scanners follow the
// scanned enemies still alive.
public class HudScan : MonoBehaviour
{
	public float damageModifier = 2;
	public float duration = 5;

	public bool isActive { get; set; }

	private List<Character> _scanned;
	private readonly CountdownTimer _timer = new CountdownTimer();

	public void Switch()
	{
		isActive = !isActive;
		if (isActive)
		{
			_timer.Run(duration + Singleton.data.statsUpgradeSumNode.scanDuration);
		}
	}

	void Update()
	{
		if (isActive && !_timer.IsRunning())
		{
			isActive = false;
		}
		if (!isActive || !Scene.Exists() || !Scene.Camera)
		{
			return;
		}
		RaycastHit hit;
		Character enemy = GetComponent<HudScreen>().EnemyUnderSight(out hit);
		if (enemy != null && !enemy.IsScanned())
		{
			enemy.Scan(damageModifier, false);
			UpdateActiveScanners();
		}
	}

	public void UpdateActiveScanners()
	{
		_scanned = Scene.Exists() ? Scene.Enemies.Where(e => e.IsScanned() && e.health > 0).ToList() : new List<Character>();
	}
}
