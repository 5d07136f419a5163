using UnityEngine;

/// <summary>
/// A log shown over the game in debug builds. The Singleton only declares a slot for it; nothing
/// in this build creates or writes one.
/// </summary>
public class OnScreenLog : MonoBehaviour
{
}
