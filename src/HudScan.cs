using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The scan mode of the HUD, switched by the scan button: while it is on, an enemy under the sight
// is scanned (a tank's weak spot then takes damageModifier times the damage). The scanners follow the
// scanned enemies still alive.
public class HudScan : MonoBehaviour
{
	public float damageModifier = 2;

	public bool isActive { get; set; }

	private List<Character> _scanned;

	public void Switch()
	{
		isActive = !isActive;
	}

	void Update()
	{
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
