// Stand-in for Unity's ParticleSystem (engine not rebuilt): nothing is simulated or drawn, so its calls change nothing.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float startLifetime = 5f;

		public void Play(bool withChildren = true) { }
		public void Stop(bool withChildren = true) { }
		public void Clear(bool withChildren = true) { }
		public void Emit(int count) { }
	}
}
