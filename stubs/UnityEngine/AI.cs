// Stand-in for UnityEngine.AI's NavMeshAgent: moves straight toward its destination on the XZ plane.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        private Vector3 _destination;

        public bool hasPath { get; private set; }

        public float remainingDistance
        {
            get
            {
                Vector3 offset = _destination - transform.position;
                return new Vector3(offset.x, 0, offset.z).magnitude;
            }
        }

        /// <summary>
        /// This stub always returns true, where Unity returns false when the request fails, such as
        /// for an agent not on a NavMesh.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            _destination = target;
            hasPath = remainingDistance > 0.05f;
            return true;
        }

        internal void Advance()
        {
            if (!enabled || !hasPath)
            {
                return;
            }
            Vector3 offset = _destination - transform.position;
            offset.y = 0;
            float step = speed * Time.deltaTime;
            if (offset.magnitude <= step)
            {
                transform.position += offset;
                hasPath = false;
                return;
            }
            transform.rotation = Quaternion.LookRotation(offset);
            transform.position += offset.normalized * step;
        }
    }
}
