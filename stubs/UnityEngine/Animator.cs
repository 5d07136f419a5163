// Stand-in for Unity's Animator (engine not rebuilt). No controller runs, so parameters go unread and
// every layer stays in one nameless state (hashes 0) and is never in a transition.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object { }

	public enum HumanBodyBones { Head = 10 }

	public struct AnimatorStateInfo
	{
		public int nameHash { get; }
		public int tagHash { get; }
	}

	public struct AnimatorTransitionInfo
	{
		public int userNameHash { get; }
	}

	public class Animator : Behaviour
	{
		public float speed = 1f;
		public bool applyRootMotion = true;
		public RuntimeAnimatorController runtimeAnimatorController;
		[SerializeField] bool _isHuman;
		[SerializeField] int _layerCount = 1;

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

		public void SetFloat(int id, float value) { }
		public void SetBool(int id, bool value) { }
		public void SetInteger(int id, int value) { }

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

		// no target match ever runs, so there is none to end
		public void InterruptMatchTarget(bool completeMatch = true) { }

		// set by the view: how many layers its controller has
		public int layerCount { get { return _layerCount; } }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }
		public bool IsInTransition(int layerIndex) { return false; }
	}
}
