/*
 * Doubles a rigidbody's drag and angular drag on each collision, then lowers both by 2 per second
 * back to their Awake values.
 */
using UnityEngine;

public class RigidbodyFixer : MonoBehaviour {
	private Rigidbody _rigidbody;
	private float _originalDrag;
	private float _originalAngularDrag;
	
	void Awake() {
		_rigidbody = gameObject.GetComponent<Rigidbody>();
		
		_originalDrag = _rigidbody.drag;
		_originalAngularDrag = _rigidbody.angularDrag;
	}
	
	void OnCollisionEnter (Collision collisionInfo) {
		_rigidbody.angularDrag *= 2;
		_rigidbody.drag *= 2;
	}

	private float AdvanceValue( float x, float dXdT, float xMin )
	{
		float rv = x + dXdT*Time.deltaTime;
		// The result is floored at the original value; a drag of 0.5 doubled to 1.0 is back at 0.5
		// after 0.25 s.
		return rv < xMin ? xMin : rv;
	}

	void Update()
	{
		if ( _rigidbody )
		{
			_rigidbody.drag = AdvanceValue( _rigidbody.drag, -2f, _originalDrag );
			_rigidbody.angularDrag = AdvanceValue( _rigidbody.angularDrag, -2f, _originalAngularDrag );
		}
		else
			Object.Destroy( this );
	}
}
