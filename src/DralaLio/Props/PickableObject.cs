/*
 * Server-side base for objects that players carry. Spawn creates one from a prefab, and SetId
 * registers it with PickabalesManager under a generated id; OnDestroy unregisters it. SetHolder
 * and ResetHolder switch the holder, the picked flag and the physics constraints, and subclasses
 * extend them. Tick is a per-tick hook for subclasses. SetPosition and HookToCarrier place the
 * object on clients, and GetState takes a transform snapshot.
 */
using UnityEngine;

namespace DralaLio.Props
{
    public class PickableObject : MonoBehaviour
    {
        /// <summary>
        /// Assigned only through SetId, which also registers the object.
        /// </summary>
        public byte Id { get; private set; }
        
        /// <summary>
        /// Captured in Start; subclasses use it as the position to return to.
        /// </summary>
        public Vector3 originalPos;
        public float moveSpeed;
        
        public bool isPicked = false;
        public PlayerItem currentHolder;
        public bool canBePicked;
        
        private Rigidbody _rigidbody;
        /// <summary>
        /// Looked up once with GetComponent and cached; the setter can replace the cached body.
        /// </summary>
        public Rigidbody Rigidbody
        {
            get
            {
                if (_rigidbody == null)
                {
                    _rigidbody = GetComponent<Rigidbody>();
                }

                return _rigidbody;
            }

            set => _rigidbody = value;
        }


        //spawn never happens on client
        public static PickableObject Spawn(PickableObject Prefab, Vector3 position, Quaternion rotation)
        {
            PickableObject pickableObject = Instantiate(Prefab, position, rotation);
            pickableObject.SetId(PickabaleIdGenerator.GetId(PickabaleType.Base));
            return pickableObject;
        }

        /// <summary>
        /// Subclass Spawn methods call this with an id of their own type so the object is tracked.
        /// </summary>
        protected void SetId(byte id)
        {
            this.Id = id;
            SingletonMB<LevelManagerServer>.Instance.PickabalesManager.Add(this);
        }

        public void Start()
        {
            originalPos = this.transform.position;
            canBePicked = true;
        }

        //Called on server only
        private void OnDestroy()
        {
            // The null-conditional skips removal when no LevelManagerServer instance is available.
            SingletonMB<LevelManagerServer>.Instance?.PickabalesManager.Remove(this);
        }

        //Virtual methods

        public virtual void Tick() { }

        public virtual void SetHolder(PlayerItem player)
        {
            SetRigidbodyConstraints();
            currentHolder = player;
            isPicked = true;
        }

        public virtual void ResetHolder()
        {
            UndoRigidbodyConstraints();
            currentHolder = null;
            isPicked = false;

            // Unparenting stops the object from following the holding spot once it is released.
            this.transform.parent = null;
        }

        //Used by clients - RPC
        public void SetPosition(Vector3 carriedPos)
        {
            this.transform.position = carriedPos;
        }

        public void HookToCarrier(Transform holdingSpot)
        {
            this.transform.parent = holdingSpot;
            // Parents the object to the holding spot and zeroes its offset, so it rides exactly on
            // that spot.
            this.transform.localPosition = Vector3.zero;
        }

        public void SetRigidbodyConstraints()
        {
            Rigidbody.constraints = RigidbodyConstraints.FreezeAll;
        }

        public void UndoRigidbodyConstraints()
        {
            // While free, only vertical movement is allowed; X and Z position and all rotation
            // stay frozen.
            Rigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
        }

        public virtual PickableItemState GetState()
        {
            PickableItemState state = new PickableItemState();

            Vector3 pos = transform.position;

            state.PositionX = pos.x;
            state.PositionY = pos.y;
            state.PositionZ = pos.z;
            // Euler angles are sent in degrees.
            state.RotationX = transform.rotation.eulerAngles.x;
            state.RotationY = transform.rotation.eulerAngles.y;
            state.RotationZ = transform.rotation.eulerAngles.z;

            return state;
        }
    }
}
