// Stand-in for Unity's MonoBehaviour (engine not rebuilt): coroutines and Invoke scheduling,
// run by UnityStandIn.Engine's frame loop.
using System;
using System.Collections;
using UnityStandIn;

namespace UnityEngine
{
	/// <summary>
	/// This stub has no StopCoroutine, StopAllCoroutines, CancelInvoke or IsInvoking, which Unity's
	/// MonoBehaviour has.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCo(this, routine);
		}
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			var m = Messages.Find(GetType(), methodName, value, value != null);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null));
		}
		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Time.time + time, rate = repeatRate });
		}
	}
}
