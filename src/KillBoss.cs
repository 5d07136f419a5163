using System.Linq;
using UnityEngine;

// Put on every boss: the task the boss fights in is won when the last boss of the scene dies.
public class KillBoss : MonoBehaviour
{
	void Awake()
	{
		GetComponent<Character>().onDying += OnBossDying;
	}

	void OnBossDying(Character boss)
	{
		bool lastBoss = !Scene.Enemies.Any(e => e != boss && e.IsBoss());
		if (lastBoss && Scene.Mission)
		{
			Scene.Mission.SendMessage("OnTaskCompleted", SendMessageOptions.DontRequireReceiver);
		}
	}
}
