using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The scan mode of the HUD; the scanners follow the scanned enemies still alive.
public class HudScan : MonoBehaviour
{
	public bool isActive { get; private set; }

	private List<Character> _scanned;

	public void UpdateActiveScanners()
	{
		_scanned = Scene.Exists() ? Scene.Enemies.Where(e => e.IsScanned() && e.health > 0).ToList() : new List<Character>();
	}
}
