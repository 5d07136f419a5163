// Stand-in for Unity's Texture, Texture2D, RenderTexture, Mesh and MeshFilter (engine not rebuilt): sizes and bounds only, no pixels.
namespace UnityEngine
{
	public class Texture : Object
	{
		[SerializeField] int _width, _height;

		internal Texture() { }
		internal Texture(int width, int height) { _width = width; _height = height; }

		public virtual int width { get { return _width; } set { _width = value; } }
		public virtual int height { get { return _height; } set { _height = value; } }
	}

	public class Texture2D : Texture
	{
		internal Texture2D() { }
	}

	public class RenderTexture : Texture
	{
		public int depth;

		public RenderTexture(int width, int height, int depth) : base(width, height) { this.depth = depth; }
	}

	public class Mesh : Object
	{
		public Bounds bounds;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}
}
