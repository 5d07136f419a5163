using UnityEngine;

// A waypoint of a helicopter's route. Child places follow their parent; a place without children
// goes back to loopPlace. At an attack point the helicopter hovers and fires.
public class HelicopterPlace : MonoBehaviour
{
	public float speed = 5;
	public bool attackPoint;
	public float precision = 1;
	public HelicopterPlace loopPlace;
}
