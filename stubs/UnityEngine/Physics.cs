// Stand-in for Unity's Physics, Collision, ContactPoint, ControllerColliderHit, PhysicMaterial (engine not rebuilt).
// Queries run against the enabled colliders of active objects; there is no simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		// this stand-in never produces contacts, so there are none to ignore
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) { }

		static List<Collider> Candidates(int layerMask)
		{
			List<Collider> list = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c != null && c.enabled && c.gameObject.activeInHierarchy && ((1 << c.gameObject.layer) & layerMask) != 0)
					list.Add(c);
			return list;
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Ray ray = new Ray(origin, direction);
			if (ray.direction.sqrMagnitude == 0f) return hits.ToArray();
			foreach (Collider c in Candidates(layerMask))
			{
				RaycastHit h;
				if (c.Raycast(ray, out h, maxDistance)) hits.Add(h);
			}
			// Hits come back nearest first in this stub, while Unity's RaycastAll gives them in no
			// set order.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Linecast(start, end, out hit, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Candidates(layerMask))
				if ((c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) found.Add(c);
			return found.ToArray();
		}
	}

	public struct ContactPoint
	{
		public Vector3 point { get; }
		public Vector3 normal { get; }
	}

	// the game's collision handlers take these; nothing collides here, so none is ever built
	public class Collision
	{
		public Collider collider { get; }
		public ContactPoint[] contacts { get; }
	}

	public class ControllerColliderHit
	{
		public Collider collider { get; }
		public Vector3 moveDirection { get; }
	}

	public enum PhysicMaterialCombine { Average = 0, Minimum = 2, Multiply = 1, Maximum = 3 }

	public class PhysicMaterial : Object
	{
		public float dynamicFriction = 0.6f;
		public float bounciness;
		public PhysicMaterialCombine frictionCombine = PhysicMaterialCombine.Average;
		public PhysicMaterialCombine bounceCombine = PhysicMaterialCombine.Average;

		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }
	}
}
