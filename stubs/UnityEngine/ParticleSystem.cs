// Stand-in for Unity's ParticleSystem (engine not rebuilt): it counts its particles and their lifetimes; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float startLifetime = 5f;
		[System.NonSerialized] readonly List<float> _lifetimes = new List<float>();

		public bool isPlaying { get; private set; }
		public int particleCount { get { return _lifetimes.Count; } }

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
		}

		public void Play(bool withChildren = true) { foreach (ParticleSystem p in Systems(withChildren)) p.isPlaying = true; }
		public void Stop(bool withChildren = true) { foreach (ParticleSystem p in Systems(withChildren)) p.isPlaying = false; }
		public void Clear(bool withChildren = true) { foreach (ParticleSystem p in Systems(withChildren)) p._lifetimes.Clear(); }

		public void Emit(int count)
		{
			for (int i = 0; i < count; i++) _lifetimes.Add(startLifetime);
		}

		void Update()
		{
			for (int i = _lifetimes.Count - 1; i >= 0; i--)
			{
				_lifetimes[i] -= Time.deltaTime;
				if (_lifetimes[i] <= 0f) _lifetimes.RemoveAt(i);
			}
		}
	}
}
