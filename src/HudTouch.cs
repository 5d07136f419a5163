using UnityEngine;

// The HUD's touch zones: the left one moves between covers, the right one aims; the tutorial
// switches them off.
public class HudTouch : MonoBehaviour
{
	public bool isLeftZoneEnabled = true;
	public bool isRightZoneEnabled = true;
}
