// Stand-in for Unity's Animator (engine not rebuilt): a store of parameters and of the state and
// transition each layer is in. No controller runs, so states change only through the SetCurrent... hooks.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object { }

	public enum HumanBodyBones
	{
		Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
		LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
		LeftToes, RightToes, LeftEye, RightEye, Jaw
	}

	public struct AnimatorStateInfo
	{
		public AnimatorStateInfo(string name, string tag, float normalizedTime = 0f, float length = 1f)
		{
			nameHash = Animator.StringToHash(name);
			tagHash = Animator.StringToHash(tag ?? "");
			this.normalizedTime = normalizedTime;
			this.length = length;
		}
		public int nameHash { get; }
		public int tagHash { get; }
		public float normalizedTime { get; }
		public float length { get; }
	}

	public struct AnimatorTransitionInfo
	{
		public AnimatorTransitionInfo(string name, string userName, float normalizedTime = 0f)
		{
			nameHash = Animator.StringToHash(name ?? "");
			userNameHash = Animator.StringToHash(userName ?? "");
			this.normalizedTime = normalizedTime;
		}
		public int nameHash { get; }
		public int userNameHash { get; }
		public float normalizedTime { get; }
	}

	public class Animator : Behaviour
	{
		public float speed = 1f;
		public bool applyRootMotion = true;
		public RuntimeAnimatorController runtimeAnimatorController;
		[SerializeField] bool _isHuman;
		[SerializeField] int _layerCount = 1;

		[System.NonSerialized] readonly Dictionary<int, object> _params = new Dictionary<int, object>();
		[System.NonSerialized] readonly Dictionary<int, AnimatorStateInfo> _states = new Dictionary<int, AnimatorStateInfo>();
		[System.NonSerialized] readonly Dictionary<int, AnimatorTransitionInfo> _transitions = new Dictionary<int, AnimatorTransitionInfo>();

		// Unity's hash of a name: CRC-32 of its characters
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (char ch in name)
			{
				crc ^= (byte)ch;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return (int)~crc;
		}

		T Get<T>(int id) { object v; return _params.TryGetValue(id, out v) && v is T ? (T)v : default(T); }

		public void SetFloat(int id, float value) { _params[id] = value; }
		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public float GetFloat(int id) { return Get<float>(id); }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public void SetBool(int id, bool value) { _params[id] = value; }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public bool GetBool(int id) { return Get<bool>(id); }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public void SetInteger(int id, int value) { _params[id] = value; }
		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public int GetInteger(int id) { return Get<int>(id); }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }

		public bool isHuman { get { return _isHuman; } }

		// a human rig's bone: the child transform named after it
		public Transform GetBoneTransform(HumanBodyBones humanBoneId)
		{
			return _isHuman ? FindDeep(transform, humanBoneId.ToString()) : null;
		}

		static Transform FindDeep(Transform t, string name)
		{
			for (int i = 0; i < t.childCount; i++)
			{
				Transform c = t.GetChild(i);
				if (c.name == name) return c;
				Transform r = FindDeep(c, name);
				if (r != null) return r;
			}
			return null;
		}

		// no clip moves the root, so it stays where the object is
		public Vector3 rootPosition { get { return transform.position; } }
		public Quaternion rootRotation { get { return transform.rotation; } }

		public bool isMatchingTarget { get; private set; }
		public void InterruptMatchTarget(bool completeMatch = true) { isMatchingTarget = false; }

		// set by the view: how many layers its controller has
		public int layerCount { get { return _layerCount; } }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo s;
			return _states.TryGetValue(layerIndex, out s) ? s : new AnimatorStateInfo("", "");
		}
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
		{
			AnimatorTransitionInfo t;
			return _transitions.TryGetValue(layerIndex, out t) ? t : new AnimatorTransitionInfo("", "");
		}
		public bool IsInTransition(int layerIndex) { return _transitions.ContainsKey(layerIndex); }

		// stand-in hooks for a host or test: put a layer into a state, start or end a transition (null ends it)
		public void SetCurrentAnimatorStateInfo(int layerIndex, AnimatorStateInfo info) { _states[layerIndex] = info; }
		public void SetAnimatorTransitionInfo(int layerIndex, AnimatorTransitionInfo? info)
		{
			if (info.HasValue) _transitions[layerIndex] = info.Value;
			else _transitions.Remove(layerIndex);
		}
	}
}
