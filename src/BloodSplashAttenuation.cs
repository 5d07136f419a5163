using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Shrinks the projector's far clip to zero over AttenuationTime, then destroys the decal. Objects
/// it touches are moved to the projected layer and reference-counted across all splashes.
/// </summary>
public class BloodSplashAttenuation : MonoBehaviour
{
	private Projector _projector;
	private float _lifeTime = 0;
	private float _initialFarClipPlane;
	private Vector3 _splashCenter = Vector3.zero;
	private float _splashRadius;
	private static int _numActiveSplashes = 0;

	// Used to properly handle the layer restore logic in timely manner in order
	// as to eliminate the splash decal 'desync'. For example, suppose we have
	// two splashes affecting the same object on the same frame, and the first
	// splash decides to restore the layer once its time runs out. In this case,
	// the other, in its turn, will be left looking at the "bare" texture
	// without the decal changing the appearance of the model.
	private static Dictionary<GameObject, int> _globallyAffectedObjects;

	// Used to restore unaffected objects on destroy.
	private List<GameObject> _locallyAffectedObjects;

	public float AttenuationTime = 10.0f;

	// Toggles the (root) game object's layer to a certain value (recursively)
	// so its hierarchy is properly affected by the projector.
	void SetLayerForHierarchy(GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		for (int i = gameObject.transform.GetChildCount(), j = 0; j < i; ++j)
			SetLayerForHierarchy(gameObject.transform.GetChild(j).gameObject, layer);
	}

	void Awake()
	{
		if (_globallyAffectedObjects == null)
			_globallyAffectedObjects = new Dictionary<GameObject, int>();

		++_numActiveSplashes;
		_projector = gameObject.GetComponent<Projector>();		
		if (_projector)
			_initialFarClipPlane = _projector.farClipPlane;
		else
			Destroy(this);
	}
	
	void OnDestroy()
	{
		--_numActiveSplashes;
		if (_locallyAffectedObjects != null)
		{
			foreach (GameObject gameObject in _locallyAffectedObjects)
			{
				if (gameObject)
				{
					// The count is the number of live splash registrations on the object. The
					// layer is reset only when the last one releases it.
					int count = _globallyAffectedObjects[gameObject];
					count--;

					if (count == 0)
					{
						_globallyAffectedObjects.Remove(gameObject);
						SetLayerForHierarchy(gameObject, Const.LayerDefault);
                    }
					else
					{
						_globallyAffectedObjects.Remove(gameObject);
						_globallyAffectedObjects.Add(gameObject, count);
                    }
				}
			}
		}
	}

	void Update ()
	{
		_lifeTime += Time.deltaTime;
		_lifeTime = _lifeTime > AttenuationTime ? AttenuationTime : _lifeTime;
		// With AttenuationTime 10, after 4 s the rate is 0.6 and the far clip is at 60%. The clamp
		// above makes the equality check below hit exactly.
		float rate = 1.0f - _lifeTime / AttenuationTime;
		_projector.farClipPlane = _initialFarClipPlane * rate;
		if (_lifeTime == AttenuationTime)
			Destroy(gameObject);
	}

	// Marks the characters and world obstacles within a certain radius from
	// the hit point. The projector has to contain the elements only of these
	// two layers.
	public void SetSplashSphere(Vector3 center, float radius)
	{
		_splashCenter = center;
		_splashRadius  = radius;

		Collider[] colliders = Physics.OverlapSphere(center, radius, Const.MaskObstacles);

		foreach (var collider in colliders)
		{
			GameObject gameObject = collider.gameObject;
			Context context = gameObject.GetComponent<Context>();
            if(context)
            {
                // Body-part colliders carrying a Context redirect to their referenced root, so
                // counting is per character.
                gameObject = context.Reference;
            }

            if (_locallyAffectedObjects == null)
                _locallyAffectedObjects = new List<GameObject>();

			// A root reached through several colliders is added and counted once per collider.
			// OnDestroy releases it the same number of times.
			_locallyAffectedObjects.Add(gameObject);

            if (_globallyAffectedObjects.ContainsKey(gameObject))
            {
                int count = _globallyAffectedObjects[gameObject];
                _globallyAffectedObjects.Remove(gameObject);
                _globallyAffectedObjects.Add(gameObject, count + 1);
            }
            else
            {
                _globallyAffectedObjects.Add(gameObject, 1);
                if(context)
                {
					// Characters are affected along with all of their body parts.
					SetLayerForHierarchy(gameObject, Const.LayerDefault);
                }
                else
                {
                    // Obstacles are affected individually.
                    gameObject.layer = Const.LayerDefault;
                }
            }
        }
	}

	// A placeholder method to later scatter blood drops around using this
	// center along with a splash radius.
	public Vector3 GetSplashSphereCenter()
	{
		return _splashCenter;
	}

	public float GetSplashSphereRadius()
	{
		return _splashRadius;
	}

	public static int GetNumActiveSplashes()
	{
		return _numActiveSplashes;
	}
}
