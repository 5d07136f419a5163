// Stand-in for the maker's sound framework (Zenmetor.SoundManager): the manager hands out named effects
// and their instances, which keep their state. Nothing is heard.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.SoundManager
{
	public enum AudioType { accept }

	public enum SoundState { Stopped, Playing, Paused }

	public interface ISoundEffect : IDisposable
	{
		void Play();
		void Play(Vector3 position);
		ISoundEffectInstance SpawnInstance();
	}

	public interface ISoundEffectInstance : IDisposable
	{
		string Name { get; }
		SoundState State { get; }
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
		public readonly List<ISoundEffectInstance> Instances = new List<ISoundEffectInstance>();

		public ISoundEffect GetEffect(string name)
		{
			return new SoundEffect(this, name);
		}

		public ISoundEffectInstance GetEffectInstance(string name)
		{
			using (ISoundEffect effect = GetEffect(name))
				return effect.SpawnInstance();
		}

		public void PauseSoundSystem(float fadeTime, AudioType except)
		{
			foreach (ISoundEffectInstance i in Instances)
				if (i.State == SoundState.Playing) i.Pause();
		}

		public void ResumeSoundSystem(float fadeTime, AudioType except)
		{
			foreach (ISoundEffectInstance i in Instances)
				if (i.State == SoundState.Paused) i.Play();
		}

		class SoundEffect : ISoundEffect
		{
			readonly SoundManager _owner;
			public string Name { get; private set; }

			public SoundEffect(SoundManager owner, string name) { _owner = owner; Name = name; }

			public void Play() { }
			public void Play(Vector3 position) { }

			public ISoundEffectInstance SpawnInstance()
			{
				SoundEffectInstance instance = new SoundEffectInstance(_owner, Name);
				_owner.Instances.Add(instance);
				return instance;
			}

			public void Dispose() { }
		}

		class SoundEffectInstance : ISoundEffectInstance
		{
			readonly SoundManager _owner;
			public string Name { get; private set; }
			public SoundState State { get; private set; }
			public Vector3 position { get; set; }

			public SoundEffectInstance(SoundManager owner, string name) { _owner = owner; Name = name; }

			public void Play() { State = SoundState.Playing; }
			public void Pause() { if (State == SoundState.Playing) State = SoundState.Paused; }
			public void Stop() { State = SoundState.Stopped; }
			public void Dispose() { State = SoundState.Stopped; _owner.Instances.Remove(this); }
		}
	}
}
