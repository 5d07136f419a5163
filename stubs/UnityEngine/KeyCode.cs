// Stand-in for Unity's KeyCode (engine not rebuilt): Unity's values for the keys the game reads.
namespace UnityEngine
{
	public enum KeyCode { Escape = 27, Space = 32 }
}
