// Stand-in for Unity's Rigidbody, ConstantForce and joints (engine not rebuilt). A body integrates its
// velocity, gravity, drag and the ConstantForce on its object on each fixed step; it does not collide.
// Torques (by mass, there is no inertia tensor) change the angular velocity, which turns the body.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeAll = 126
	}

	public class Rigidbody : Component
	{
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool detectCollisions = true;
		public float maxAngularVelocity = 7f;
		public RigidbodyConstraints constraints;

		[SerializeField] Vector3 _velocity;
		[SerializeField] Vector3 _angularVelocity;
		[NonSerialized] bool _sleeping;
		[NonSerialized] Vector3 _force, _acceleration;

		public Vector3 velocity { get { return _velocity; } set { _velocity = value; _sleeping = false; } }
		public Vector3 angularVelocity
		{
			get { return _angularVelocity; }
			set { _angularVelocity = Vector3.ClampMagnitude(value, maxAngularVelocity); _sleeping = false; }
		}

		public void Sleep() { _sleeping = true; }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			_sleeping = false;
			switch (mode)
			{
				case ForceMode.Force: _force += force; break;
				case ForceMode.Acceleration: _acceleration += force; break;
				case ForceMode.Impulse: _velocity += force / mass; break;
				case ForceMode.VelocityChange: _velocity += force; break;
			}
		}

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			float dt = Time.fixedDeltaTime;
			switch (mode)
			{
				case ForceMode.Force: angularVelocity += torque / mass * dt; break;
				case ForceMode.Acceleration: angularVelocity += torque * dt; break;
				case ForceMode.Impulse: angularVelocity += torque / mass; break;
				case ForceMode.VelocityChange: angularVelocity += torque; break;
			}
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			AddTorque(transform.rotation * torque, mode);
		}

		/// <summary>
		/// Called among the scripts' FixedUpdate messages in component order, so a Force added by a
		/// later component waits a step; Unity simulates after all of them.
		/// </summary>
		void FixedUpdate()
		{
			Vector3 force = _force, accel = _acceleration;
			_force = _acceleration = Vector3.zero;
			if (isKinematic || _sleeping) return;
			float dt = Time.fixedDeltaTime;
			foreach (ConstantForce cf in GetComponents<ConstantForce>())
			{
				if (!cf.enabled) continue;
				force += cf.force + transform.rotation * cf.relativeForce;
				angularVelocity += (cf.torque + transform.rotation * cf.relativeTorque) / mass * dt;
			}
			if (useGravity) accel += Physics.gravity;
			_velocity += (accel + force / mass) * dt;
			_velocity *= Mathf.Clamp01(1f - drag * dt);
			_angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
			// Rotation constraints are not read, so FreezeAll still lets the body turn, unlike
			// Unity.
			if (_angularVelocity.sqrMagnitude > 0f)
				transform.rotation = Quaternion.AngleAxis(_angularVelocity.magnitude * dt * Mathf.Rad2Deg, _angularVelocity.normalized) * transform.rotation;
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) _velocity.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) _velocity.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) _velocity.z = 0f;
			transform.position += _velocity * dt;
		}
	}

	public class ConstantForce : Behaviour
	{
		public Vector3 force;
		public Vector3 relativeForce;
		public Vector3 torque;
		public Vector3 relativeTorque;
	}

	/// <summary>
	/// These join nothing; Unity's FixedJoint locks its body to another.
	/// </summary>
	public class CharacterJoint : Component { }

	public class FixedJoint : Component { }
}
