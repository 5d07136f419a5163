// Stand-in for NGUI's UIRoot: the top of the UI hierarchy (holds NUI and the UI camera in the game's
// view). The UI is laid out for a fixed virtual height (manualHeight), whatever the screen's size.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;

	public int activeHeight { get { return manualHeight; } }
}
