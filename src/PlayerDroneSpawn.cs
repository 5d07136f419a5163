using UnityEngine;

// A point of a task from which the player's drones and rocket strikes are launched.
public class PlayerDroneSpawn : MonoBehaviour
{
}
