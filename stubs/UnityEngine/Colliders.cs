// Stand-in for Unity's Collider, SphereCollider, BoxCollider, CapsuleCollider and CharacterController
// (engine not rebuilt): shapes that answer ray and overlap queries; nothing is simulated.
using System;

namespace UnityEngine
{
	public abstract class Collider : Component
	{
		[SerializeField] bool _enabled = true;
		[SerializeField] PhysicMaterial _material;

		public bool enabled { get { return _enabled; } set { _enabled = value; } }

		// as in Unity, never null: a collider without one gets its own default material
		public PhysicMaterial material
		{
			get { if (_material == null) _material = new PhysicMaterial("Default (Instance)"); return _material; }
			set { _material = value; }
		}

		// the body this collider belongs to: on its object or on a parent
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody r = t.GetComponent<Rigidbody>();
					if (r != null) return r;
				}
				return null;
			}
		}

		/// <summary>
		/// This stub computes the box whether or not the collider is enabled; Unity gives an empty
		/// box for a disabled collider.
		/// </summary>
		public Bounds bounds { get { return WorldBounds(); } }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float t;
			Vector3 n;
			if (!enabled || !RaycastShape(ray.origin, ray.direction, out t, out n) || t > maxDistance) return false;
			hitInfo.point = ray.GetPoint(t);
			hitInfo.normal = n;
			hitInfo.distance = t;
			hitInfo.collider = this;
			return true;
		}

		// entry distance along a normalized direction; false when missed or when the origin is inside (as Unity)
		internal abstract bool RaycastShape(Vector3 origin, Vector3 dir, out float t, out Vector3 normal);
		// the point itself when inside
		internal abstract Vector3 ClosestPoint(Vector3 p);
		internal abstract Bounds WorldBounds();

		internal Vector3 LossyScale()
		{
			Vector3 s = transform.lossyScale;
			return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
		}

		internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 normal)
		{
			t = 0f;
			normal = Vector3.zero;
			Vector3 m = o - c;
			float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
			if (cc <= 0f || b > 0f) return false;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			t = -b - (float)Math.Sqrt(disc);
			normal = ((o + d * t) - c).normalized;
			return true;
		}

		internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
		{
			Vector3 ab = b - a;
			float l = ab.sqrMagnitude;
			if (l < 1E-12f) return a;
			return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
		}

		internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 p1, Vector3 p2, float r, out float t, out Vector3 normal)
		{
			t = float.MaxValue;
			normal = Vector3.zero;
			if ((o - ClosestOnSegment(o, p1, p2)).sqrMagnitude <= r * r) return false;
			bool hit = false;
			float ts;
			Vector3 ns;
			if (RaySphere(o, d, p1, r, out ts, out ns) && ts < t) { t = ts; normal = ns; hit = true; }
			if (RaySphere(o, d, p2, r, out ts, out ns) && ts < t) { t = ts; normal = ns; hit = true; }
			Vector3 axis = p2 - p1;
			float len = axis.magnitude;
			if (len > 1E-06f)
			{
				Vector3 a = axis / len, m = o - p1;
				Vector3 dp = d - a * Vector3.Dot(d, a), mp = m - a * Vector3.Dot(m, a);
				float A = Vector3.Dot(dp, dp), B = 2f * Vector3.Dot(mp, dp), C = Vector3.Dot(mp, mp) - r * r;
				float disc = B * B - 4f * A * C;
				if (A > 1E-12f && disc >= 0f)
				{
					ts = (-B - (float)Math.Sqrt(disc)) / (2f * A);
					float s = Vector3.Dot(m + d * ts, a);
					if (ts >= 0f && s >= 0f && s <= len && ts < t)
					{
						t = ts;
						normal = ((o + d * ts) - (p1 + a * s)).normalized;
						hit = true;
					}
				}
			}
			return hit;
		}

		internal static Bounds CapsuleBounds(Vector3 p1, Vector3 p2, float r)
		{
			Bounds b = new Bounds(p1, Vector3.zero);
			b.Encapsulate(p2);
			b.extents += new Vector3(r, r, r);
			return b;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
		float WorldRadius { get { Vector3 s = LossyScale(); return radius * Math.Max(s.x, Math.Max(s.y, s.z)); } }

		internal override bool RaycastShape(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			return RaySphere(origin, dir, WorldCenter, WorldRadius, out t, out normal);
		}

		internal override Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 c = WorldCenter, d = p - c;
			float r = WorldRadius;
			return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
		}

		internal override Bounds WorldBounds() { float r = WorldRadius; return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override bool RaycastShape(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			t = 0f;
			normal = Vector3.zero;
			// in local space the ray keeps its parameter, so t stays a world distance
			Vector3 lo = transform.InverseTransformPoint(origin), ld = transform.InverseTransformPoint(origin + dir) - lo;
			Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(ld[i]) < 1E-12f)
				{
					if (lo[i] < min[i] || lo[i] > max[i]) return false;
					continue;
				}
				float t1 = (min[i] - lo[i]) / ld[i], t2 = (max[i] - lo[i]) / ld[i];
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
				if (t1 > tmin) { tmin = t1; axis = i; }
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			if (axis < 0 || tmin < 0f) return false;
			t = tmin;
			Vector3 ln = Vector3.zero, s = LossyScale();
			ln[axis] = ld[axis] > 0f ? -1f : 1f;
			normal = (transform.rotation * new Vector3(ln.x / Math.Max(s.x, 1E-06f), ln.y / Math.Max(s.y, 1E-06f), ln.z / Math.Max(s.z, 1E-06f))).normalized;
			return true;
		}

		internal override Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 lp = transform.InverseTransformPoint(p);
			Vector3 c = Vector3.Max(center - size * 0.5f, Vector3.Min(center + size * 0.5f, lp));
			return c == lp ? p : transform.TransformPoint(c);
		}

		internal override Bounds WorldBounds()
		{
			Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
			return b;
		}
	}

	// the shape CapsuleCollider and CharacterController share: a segment along one local axis, swept by a radius
	public abstract class CapsuleShape : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;

		// 0, 1, 2: the local x, y or z axis the capsule stands along
		internal abstract int Axis { get; }

		void Segment(out Vector3 p1, out Vector3 p2, out float r)
		{
			Vector3 axis = Vector3.zero, s = LossyScale();
			axis[Axis] = Math.Max(0f, height * 0.5f - radius);
			p1 = transform.TransformPoint(center + axis);
			p2 = transform.TransformPoint(center - axis);
			r = radius * Math.Max(s[(Axis + 1) % 3], s[(Axis + 2) % 3]);
		}

		internal override bool RaycastShape(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			Vector3 p1, p2; float r;
			Segment(out p1, out p2, out r);
			return RayCapsule(origin, dir, p1, p2, r, out t, out normal);
		}

		internal override Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 p1, p2; float r;
			Segment(out p1, out p2, out r);
			Vector3 q = ClosestOnSegment(p, p1, p2);
			return (p - q).sqrMagnitude <= r * r ? p : q + (p - q).normalized * r;
		}

		internal override Bounds WorldBounds()
		{
			Vector3 p1, p2; float r;
			Segment(out p1, out p2, out r);
			return CapsuleBounds(p1, p2, r);
		}
	}

	public class CapsuleCollider : CapsuleShape
	{
		// 0, 1, 2: the local x, y or z axis
		public int direction = 1;

		internal override int Axis { get { return direction; } }
	}

	// an upright capsule, as Unity's
	public class CharacterController : CapsuleShape
	{
		/// <summary>
		/// Only the shape is kept; unlike Unity's CharacterController, this stub has no Move, no
		/// grounded state and no skin width.
		/// </summary>
		internal override int Axis { get { return 1; } }
	}
}
