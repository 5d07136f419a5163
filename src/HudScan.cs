using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The scan mode of the HUD: switched on, it scans the living enemies (revealing weak spots, which
// then take more damage) and outlines them; the scanners follow the scanned enemies still alive.
public class HudScan : MonoBehaviour
{
	public float weakSpotDamageModifier = 2;
	public Color outlineColor = Color.red;

	public bool isActive { get; private set; }

	private List<Character> _scanned = new List<Character>();

	public void SetActive(bool active)
	{
		isActive = active;
		if (active)
		{
			foreach (var enemy in Scene.Enemies.Where(e => !e.IsScanned()))
			{
				enemy.Scan(weakSpotDamageModifier, true);
				enemy.Outline(3, outlineColor);
			}
		}
		UpdateActiveScanners();
	}

	public IEnumerable<Character> activeScanners
	{
		get { return _scanned; }
	}

	public void UpdateActiveScanners()
	{
		_scanned = Scene.Exists() ? Scene.Enemies.Where(e => e.IsScanned() && e.health > 0).ToList() : new List<Character>();
	}
}
