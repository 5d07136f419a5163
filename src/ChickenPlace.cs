/*
 * Snaps this point onto the nav mesh on Awake and draws scene-view gizmos that link it to
 * neighbouring points.
 */
using UnityEngine;

public class ChickenPlace : MonoBehaviourExt
{

	/// <summary>
	/// Neighbouring points, each joined to this one by a cyan gizmo line.
	/// </summary>
	public ChickenPlace[] AdjacentPoints;

	void Awake()
	{
		LogTo("Mission.Cover");
		Util.PlaceOnNavMesh(gameObject);
		foreach (var p in AdjacentPoints)
		{
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawSphere(transform.position, 0.15f);
		if (AdjacentPoints.Length > 0)
		{
			foreach (var p in AdjacentPoints)
			{
				Gizmos.color = Color.cyan;
				Gizmos.DrawLine(transform.position, p.transform.position);
			}
		}
		else if (Util.IsSelectedInEditor(gameObject))
		{
			// With no neighbours set, a selected point draws lines to every ChickenPlace found in
			// the scene.
			var others = Util.FindObjectsOfType<ChickenPlace>();
			foreach (var p in others)
			{
				Gizmos.color = Color.cyan;
				Gizmos.DrawLine(transform.position, p.transform.position);
			}
		}
	}
}
