// Stand-in for Unity's Transform and Space (engine not rebuilt): hierarchy, path Find,
// local/world position, rotation and scale, directions and point conversions.
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal List<Transform> kids = new List<Transform>();
		internal Vector3 lp = Vector3.zero, ls = Vector3.one;
		internal Quaternion lr = Quaternion.identity;

		internal Transform() { }

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return _parent == null ? lp : _parent.TransformPoint(lp); }
			set { lp = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return _parent == null ? lr : _parent.rotation * lr; }
			set { lr = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return _parent == null ? ls : Vector3.Scale(_parent.lossyScale, ls); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		public Vector3 TransformPoint(Vector3 p)
		{
			var r = lp + lr * Vector3.Scale(ls, p);
			return _parent == null ? r : _parent.TransformPoint(r);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var q = Quaternion.Inverse(lr) * ((_parent == null ? p : _parent.InverseTransformPoint(p)) - lp);
			return new Vector3(Div(q.x, ls.x), Div(q.y, ls.y), Div(q.z, ls.z));
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public void Rotate(Vector3 eulerAngles, Space relativeTo = Space.Self)
		{
			var q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self) lr = lr * q; else rotation = q * rotation;
		}
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			if (relativeTo == Space.Self) lr = lr * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if ((object)p != null && p.destroyed) p = null;
			if (p == _parent) return;
			for (var x = p; x != null; x = x._parent)
				if (x == this) { Debug.LogError("Cannot make a transform a child of itself"); return; }
			Vector3 wp = position, wsc = lossyScale;
			Quaternion wr = rotation;
			bool was = go.activeInHierarchy;
			if (_parent != null) _parent.kids.Remove(this); else Engine.roots.Remove(go);
			_parent = p;
			if (p != null) p.kids.Add(this); else if (!go.isAsset) Engine.roots.Add(go);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				var ps = p == null ? Vector3.one : p.lossyScale;
				ls = new Vector3(Div(wsc.x, ps.x), Div(wsc.y, ps.y), Div(wsc.z, ps.z));
			}
			Engine.ActiveChanged(go, was);
		}
		public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
		public int childCount { get { return kids.Count; } }
		public int GetChildCount() { return kids.Count; }
		/// <summary>
		/// An index outside 0..childCount-1 throws the list's ArgumentOutOfRangeException in this
		/// stub, whereas Unity throws a UnityException for a child out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return kids[index]; }

		// Path of child names separated by '/', relative to this transform.
		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				if (part.Length == 0) continue;
				t = t.kids.Find(k => k.go._name == part);
				if (t == null) return null;
			}
			return t;
		}

		/// <summary>
		/// Walks a copy of the child list taken when the loop starts, so children added, removed or
		/// reparented inside a foreach do not change what it visits; Unity's enumerator reads the
		/// children by index as it goes, so the same changes can skip or repeat children there.
		/// </summary>
		public IEnumerator GetEnumerator() { return kids.ToArray().GetEnumerator(); }
	}
}
