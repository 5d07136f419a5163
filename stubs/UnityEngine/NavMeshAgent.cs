// Stand-in for Unity's NavMeshAgent and NavMeshObstacle (engine not rebuilt). There is no navigation mesh:
// an agent heads straight for its destination at its speed, turning toward where it goes.
namespace UnityEngine
{
	public enum NavMeshPathStatus { PathComplete = 0, PathInvalid = 2 }

	public enum ObstacleAvoidanceType { NoObstacleAvoidance = 0, HighQualityObstacleAvoidance = 4 }

	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		public float angularSpeed = 120f;
		public float acceleration = 8f;
		public float radius = 0.5f;
		public float height = 2f;
		public bool autoRepath = true;
		public bool updatePosition = true;
		public bool updateRotation = true;
		public ObstacleAvoidanceType obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;

		[System.NonSerialized] Vector3 _position;
		[System.NonSerialized] bool _placed, _stopped;

		public Vector3 destination { get; private set; }
		public bool hasPath { get; private set; }
		// paths are found at once
		public bool pathPending { get { return false; } }
		public NavMeshPathStatus pathStatus { get; private set; }
		public Vector3 velocity { get; set; }

		// the agent's own position, which follows the object while updatePosition is on
		Vector3 Position
		{
			get { if (!_placed || updatePosition) { _position = transform.position; _placed = true; } return _position; }
			set { _position = value; if (updatePosition) transform.position = value; }
		}

		/// <summary>
		/// Always returns true with a complete path, while Unity can refuse when no navigation mesh
		/// reaches the target.
		/// </summary>
		public bool SetDestination(Vector3 target)
		{
			destination = target;
			hasPath = true;
			pathStatus = NavMeshPathStatus.PathComplete;
			_stopped = false;
			return true;
		}

		public void Stop() { _stopped = true; velocity = Vector3.zero; }

		public void ResetPath() { hasPath = false; velocity = Vector3.zero; }

		public void Move(Vector3 offset) { Position = Position + offset; }

		void Update()
		{
			if (!hasPath || _stopped) return;
			float dt = Time.deltaTime;
			Vector3 to = destination - Position;
			float dist = to.magnitude;
			if (dist < 1E-03f || dt <= 0f)
			{
				velocity = Vector3.zero;
				return;
			}
			// Runs at full speed from the first frame in a straight line, ignoring acceleration,
			// radius and avoidance; Unity speeds up by acceleration and steers around other
			// agents.
			float step = Mathf.Min(speed * dt, dist);
			Vector3 dir = to / dist;
			velocity = dir * (step / dt);
			Position = Position + dir * step;
			Vector3 flat = new Vector3(dir.x, 0f, dir.z);
			if (updateRotation && flat.sqrMagnitude > 1E-06f)
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
		}
	}

	public class NavMeshObstacle : Behaviour
	{
		public float radius = 0.5f;
		public float height = 2f;
	}
}
