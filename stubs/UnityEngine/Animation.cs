// Stand-in for Unity's legacy Animation, AnimationState, AnimationClip and AnimationCurve (engine not rebuilt).
// States keep time as frames run; nothing is posed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

	public class AnimationClip : Object
	{
		/// <summary>
		/// A settable field that is 1 by default; Unity's AnimationClip.length is read-only and
		/// comes from the clip's own keys.
		/// </summary>
		public float length = 1f;
	}

	public class AnimationState
	{
		internal AnimationState(AnimationClip clip) { this.clip = clip; }

		public AnimationClip clip { get; }
		public float length { get { return clip.length; } }
		public float speed = 1f;
		public float time;
		public float weight;
		public bool enabled;

		// Unity lets a state be tested like an object
		public static implicit operator bool(AnimationState s) { return (object)s != null; }
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		[SerializeField] AnimationClip[] _animations = new AnimationClip[0];

		[NonSerialized] Dictionary<string, AnimationState> _states;
		[NonSerialized] readonly List<AnimationState> _queue = new List<AnimationState>();

		Dictionary<string, AnimationState> States
		{
			get
			{
				if (_states == null)
				{
					_states = new Dictionary<string, AnimationState>();
					foreach (AnimationClip c in _animations) if (c != null) AddClip(c, c.name);
					if (clip != null && !_states.ContainsKey(clip.name)) AddClip(clip, clip.name);
				}
				return _states;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = new AnimationState(clip);
			States[newName] = s;
		}

		public AnimationState this[string name]
		{
			get { AnimationState s; return States.TryGetValue(name, out s) ? s : null; }
		}

		public bool isPlaying { get { foreach (AnimationState s in States.Values) if (s.enabled) return true; return false; } }

		public bool Play() { return clip != null && Play(clip.name); }

		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			// The mode argument is ignored, so every other state stops as with StopAll; in Unity,
			// StopSameLayer leaves states on other layers playing.
			foreach (AnimationState o in States.Values) if (o != s) Stop(o);
			_queue.Clear();
			s.enabled = true;
			s.weight = 1f;
			return true;
		}

		// no blending here: the fade ends at once
		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }

		/// <summary>
		/// This stub queues and returns the named state itself, so queuing one clip twice adds the
		/// same state twice; Unity's PlayQueued instead creates and returns a duplicate state.
		/// </summary>
		public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer)
		{
			AnimationState s = this[animation];
			if (s == null) return null;
			if (queue == QueueMode.PlayNow || !isPlaying) Play(animation, mode);
			else _queue.Add(s);
			return s;
		}

		public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer)
		{
			return PlayQueued(animation, queue, mode);
		}

		static void Stop(AnimationState s) { s.enabled = false; s.time = 0f; s.weight = 0f; }

		public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0f; }

		void Start()
		{
			if (playAutomatically) Play();
		}

		void Update()
		{
			foreach (AnimationState s in new List<AnimationState>(States.Values))
			{
				if (!s.enabled) continue;
				s.time += Time.deltaTime * s.speed;
				// no clip sets a wrap mode, so each plays once
				if (s.speed >= 0f ? s.time >= s.length : s.time <= 0f)
				{
					Stop(s);
					if (_queue.Count > 0 && !isPlaying)
					{
						AnimationState next = _queue[0];
						_queue.RemoveAt(0);
						next.enabled = true;
						next.weight = 1f;
					}
				}
			}
		}
	}

	public struct Keyframe
	{
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
		public float time;
		public float value;
	}

	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve() { keys = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		// straight lines between the keys, held flat before the first and after the last
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
			{
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					float span = b.time - a.time;
					return span > 0f ? a.value + (b.value - a.value) * (time - a.time) / span : b.value;
				}
			}
			return keys[keys.Length - 1].value;
		}
	}
}
