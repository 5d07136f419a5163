using UnityEngine;

/// <summary>
/// Sets the z angle from elapsed time each frame; Repeat keeps it within [0, 360).
/// </summary>
public class MapCompass : MonoBehaviour {
	public float rotationSpeed = 1;
	
	// Update is called once per frame
	void LateUpdate () {
		Vector3 euler = transform.eulerAngles;
		euler.z = Mathf.Repeat(Time.time * rotationSpeed, 360);
		transform.eulerAngles = euler;
	}
}
