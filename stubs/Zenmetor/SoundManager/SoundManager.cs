// Stand-in for the maker's sound framework (Zenmetor.SoundManager): the manager hands out named effects
// and their instances, which keep their state and volume. Nothing is heard.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.SoundManager
{
	public enum AudioType { accept }

	public enum SoundState { Stopped, Playing, Paused }

	public interface ISoundEffect : IDisposable
	{
		string Name { get; }
		void Play();
		void Play(Vector3 position);
		ISoundEffectInstance SpawnInstance();
	}

	public interface ISoundEffectInstance : IDisposable
	{
		string Name { get; }
		SoundState State { get; }
		float Volume { get; set; }
		Vector3 position { get; set; }
		void Play();
		void Pause();
		void Stop();
	}

	public class SoundManager
	{
		public static SoundManager Instance { get; private set; }

		public static void Init()
		{
			if (Instance == null) Instance = new SoundManager();
		}

		public float VolumeMusic = 1f;
		public float VolumeSounds = 1f;
		public bool IsPaused { get; private set; }
		public readonly List<ISoundEffect> Effects = new List<ISoundEffect>();
		public readonly List<ISoundEffectInstance> Instances = new List<ISoundEffectInstance>();

		public ISoundEffect GetEffect(string name)
		{
			SoundEffect effect = new SoundEffect(this, name);
			Effects.Add(effect);
			return effect;
		}

		public ISoundEffectInstance GetEffectInstance(string name)
		{
			using (ISoundEffect effect = GetEffect(name))
				return effect.SpawnInstance();
		}

		public void PauseSoundSystem(float fadeTime, AudioType except)
		{
			IsPaused = true;
			foreach (ISoundEffectInstance i in Instances)
				if (i.State == SoundState.Playing) i.Pause();
		}

		public void ResumeSoundSystem(float fadeTime, AudioType except)
		{
			IsPaused = false;
			foreach (ISoundEffectInstance i in Instances)
				if (i.State == SoundState.Paused) i.Play();
		}

		class SoundEffect : ISoundEffect
		{
			readonly SoundManager _owner;
			public string Name { get; private set; }
			public int PlayCount;

			public SoundEffect(SoundManager owner, string name) { _owner = owner; Name = name; }

			public void Play() { PlayCount++; }
			public void Play(Vector3 position) { PlayCount++; }

			public ISoundEffectInstance SpawnInstance()
			{
				SoundEffectInstance instance = new SoundEffectInstance(_owner, Name);
				_owner.Instances.Add(instance);
				return instance;
			}

			public void Dispose() { _owner.Effects.Remove(this); }
		}

		class SoundEffectInstance : ISoundEffectInstance
		{
			readonly SoundManager _owner;
			public string Name { get; private set; }
			public SoundState State { get; private set; }
			public float Volume { get; set; }
			public Vector3 position { get; set; }

			public SoundEffectInstance(SoundManager owner, string name) { _owner = owner; Name = name; Volume = 1f; }

			public void Play() { State = SoundState.Playing; }
			public void Pause() { if (State == SoundState.Playing) State = SoundState.Paused; }
			public void Stop() { State = SoundState.Stopped; }
			public void Dispose() { State = SoundState.Stopped; _owner.Instances.Remove(this); }
		}
	}
}
