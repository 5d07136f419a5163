// Stand-in for Unity's renderers, Projector and LensFlare (engine not rebuilt): they hold what is set on them; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool _enabled = true;
		[SerializeField] Material[] _sharedMaterials = new Material[0];
		// materials this renderer made or was given at run time: .material hands them out without copying again
		[NonSerialized] readonly List<Material> _own = new List<Material>();

		public bool enabled { get { return _enabled; } set { _enabled = value; } }

		public Material[] sharedMaterials
		{
			get { return (Material[])_sharedMaterials.Clone(); }
			set { _sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		Material Own(int i)
		{
			Material m = _sharedMaterials[i];
			if (m == null || _own.Contains(m)) return m;
			Material copy = new Material(m);
			copy.name = m.name + " (Instance)";
			_own.Add(copy);
			_sharedMaterials[i] = copy;
			return copy;
		}

		// as in Unity, the first access gives this renderer its own copy of the shared material
		public Material material
		{
			get { return _sharedMaterials.Length > 0 ? Own(0) : null; }
			set
			{
				if (_sharedMaterials.Length == 0) _sharedMaterials = new Material[1];
				_sharedMaterials[0] = value;
				if (value != null) _own.Add(value);
			}
		}

		public Material[] materials
		{
			get
			{
				Material[] r = new Material[_sharedMaterials.Length];
				for (int i = 0; i < r.Length; i++) r[i] = Own(i);
				return r;
			}
			set { sharedMaterials = value; if (value != null) foreach (Material m in value) if (m != null) _own.Add(m); }
		}

		// world box of the mesh on this object, or a point at the object when there is none
		public Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				if (f == null || f.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds local = f.sharedMesh.bounds;
				Bounds b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] _positions = new Vector3[0];

		public void SetVertexCount(int count) { Array.Resize(ref _positions, Math.Max(0, count)); }

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= _positions.Length)
			{
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			_positions[index] = position;
		}

		// nothing is drawn, so widths and colours are not kept
		public void SetWidth(float start, float end) { }
		public void SetColors(Color start, Color end) { }
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
	}

	public class Projector : Behaviour
	{
		public float farClipPlane = 100f;
		public float orthographicSize = 10f;
		public Material material;
	}

	public class LensFlare : Behaviour
	{
		public float brightness = 1f;
		public Color color = Color.white;
	}
}
