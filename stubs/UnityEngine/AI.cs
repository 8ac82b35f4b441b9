// Stand-in for Unity's navigation (UnityEngine.AI): the agent keeps its settings and destination; there is
// no nav mesh, so nothing moves except by Warp.
namespace UnityEngine.AI
{
	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		public float acceleration = 8f;
		public float angularSpeed = 120f;
		public bool isStopped;
		public bool hasPath { get; private set; }
		public Vector3 destination { get; private set; }

		public bool SetDestination(Vector3 target) { destination = target; hasPath = true; return true; }
		public bool Warp(Vector3 newPosition) { transform.position = newPosition; hasPath = false; return true; }
		public void Stop() { isStopped = true; }
		public void Resume() { isStopped = false; }
	}
}
