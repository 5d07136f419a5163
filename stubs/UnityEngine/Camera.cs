// Stand-in for Unity's Camera (engine not rebuilt): holds its settings and maps points between the world,
// the viewport and the screen from its transform and projection; nothing is rendered.
using System;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
		public RenderTexture targetTexture;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		[SerializeField] float _aspect = -1f;

		// the old name of the far clip plane
		public float far { get { return farClipPlane; } set { farClipPlane = value; } }

		public int pixelHeight { get { return (int)PixelH; } }
		float PixelW { get { return (targetTexture != null ? targetTexture.width : Screen.width) * rect.width; } }
		float PixelH { get { return (targetTexture != null ? targetTexture.height : Screen.height) * rect.height; } }
		// the old name of pixelWidth
		public float GetScreenWidth() { return PixelW; }

		// follows the screen until set
		public float aspect
		{
			get { return _aspect > 0f ? _aspect : (PixelH > 0f ? PixelW / PixelH : 1f); }
			set { _aspect = value; }
		}

		// nothing is drawn by this stand-in, so a manual render has no effect
		public void Render() { }

		// also takes the other camera's place and layer, as Unity does
		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			orthographic = other.orthographic;
			orthographicSize = other.orthographicSize;
			depth = other.depth;
			cullingMask = other.cullingMask;
			clearFlags = other.clearFlags;
			backgroundColor = other.backgroundColor;
			targetTexture = other.targetTexture;
			rect = other.rect;
			_aspect = other._aspect;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
			gameObject.layer = other.gameObject.layer;
		}

		// half sizes of the view at distance 1 (perspective) or of the box (orthographic)
		void HalfExtents(out float hw, out float hh)
		{
			hh = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			hw = hh * aspect;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hw, hh;
			HalfExtents(out hw, out hh);
			float d = orthographic ? 1f : p.z;
			if (d == 0f) d = 1E-06f;
			return new Vector3(0.5f + p.x / (d * hw) * 0.5f, 0.5f + p.y / (d * hh) * 0.5f, p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return ViewportToScreen(v);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			float w = PixelW, h = PixelH;
			return new Vector3((position.x - rect.x * w / rect.width) / w, (position.y - rect.y * h / rect.height) / h, position.z);
		}

		Vector3 ViewportToScreen(Vector3 v)
		{
			float w = PixelW, h = PixelH;
			return new Vector3(v.x * w + rect.x * w / rect.width, v.y * h + rect.y * h / rect.height, v.z);
		}

		// from the near plane through the viewport point
		public Ray ViewportPointToRay(Vector3 position)
		{
			float hw, hh;
			HalfExtents(out hw, out hh);
			float x = (position.x - 0.5f) * 2f, y = (position.y - 0.5f) * 2f;
			Quaternion r = transform.rotation;
			if (orthographic)
				return new Ray(transform.position + r * new Vector3(x * hw, y * hh, nearClipPlane), r * Vector3.forward);
			Vector3 dir = r * new Vector3(x * hw, y * hh, 1f);
			return new Ray(transform.position + dir * nearClipPlane, dir);
		}
	}
}
