// Stand-in for UnityEngine.Collision and UnityEngine.ContactPoint (Unity engine): one report of a
// contact, as seen by one of the two objects. A new one is made for every callback.
namespace UnityEngine
{
    public class Collision
    {
        private readonly ContactPoint contact;

        internal Collision(Collider other, Vector3 point, Vector3 normal)
        {
            collider = other;
            Rigidbody body = other.attachedRigidbody;
            gameObject = body != null ? body.gameObject : other.gameObject;
            contact = new ContactPoint(point, normal);
        }

        /// <summary>The other collider.</summary>
        public Collider collider { get; }

        /// <summary>The other collider's Rigidbody object if it has one, else the collider's object.</summary>
        public GameObject gameObject { get; }

        /// <summary>The contact; its normal points from the other object toward this one.</summary>
        public ContactPoint GetContact(int index) => contact;
    }

    public struct ContactPoint
    {
        internal ContactPoint(Vector3 point, Vector3 normal)
        {
            this.point = point;
            this.normal = normal;
        }

        public Vector3 point { get; }

        public Vector3 normal { get; }
    }
}
