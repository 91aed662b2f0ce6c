using UnityEngine;
using UnityEngine.Events;
using MoreMountains.Tools;

namespace MoreMountains.TopDownEngine
{
	public class TopDownController : MonoBehaviour
	{
		[Header("Gravity")]
		/// the current gravity to apply to our character (negative goes down, 
        /// positive goes up, higher value, higher acceleration)
		[Tooltip("the current gravity to apply to our character (negative goes down, positive goes up, higher value, higher acceleration)")]
		public float Gravity = -30f;
		/// whether or not the gravity is currently being applied to this character
        [Tooltip("whether or not the gravity is currently being applied to this character")]
		public bool GravityActive = true;

        [MMReadOnly]
        /// the current velocity in units/second
        [Tooltip("the current velocity in units/second")]
		public Vector3 Velocity;
        [MMReadOnly]
        /// whether or not the character is grounded
        [Tooltip("whether or not the character is grounded")]
        public bool Grounded;
        [MMReadOnly]
        /// whether or not the character got grounded this frame
        [Tooltip("whether or not the character got grounded this frame")]
        public bool JustGotGrounded;
        [MMReadOnly]
        /// the current movement of the character
        [Tooltip("the current movement of the character")]
        public Vector3 CurrentMovement;
        [MMReadOnly]
        /// the direction the character is going in
        [Tooltip("the direction the character is going in")]
        public Vector3 CurrentDirection;

        protected Vector3 _positionLastFrame;
        protected bool _groundedLastFrame;

        protected virtual void Awake()
        {
			CurrentDirection = transform.forward;
        }

		/// <summary>
		/// CheckIfGrounded runs first so JustGotGrounded is up to date before friction and
		/// direction are handled.
		/// </summary>
		protected virtual void Update()
		{
			CheckIfGrounded();
			HandleFriction();
			DetermineDirection();
		}

        protected virtual void DetermineDirection()
        {

        }

		protected virtual void FixedUpdate()
		{
			
		}

		/// <summary>
		/// Runs after all Update calls, so _positionLastFrame holds the position at the end of the
		/// frame.
		/// </summary>
		protected virtual void LateUpdate()
		{
			_positionLastFrame = transform.position;
		}

        protected virtual void CheckIfGrounded()
        {
            // True only on the frame Grounded flips from false to true, and cleared on the next
            // frame.
            JustGotGrounded = (!_groundedLastFrame && Grounded);
            _groundedLastFrame = Grounded;
        }
        
		/// <summary>
		/// The base controller ignores movement and collision toggles; these do nothing unless
		/// overridden.
		/// </summary>
		public virtual void SetMovement(Vector3 movement)
		{
			return;
		}

        public virtual void CollisionsOn()
        {
            return;
        }

        public virtual void CollisionsOff()
        {
            return;
        }

        protected virtual void HandleFriction()
        {

        }

        /// <summary>
        /// Unlike Awake, sets CurrentDirection to zero rather than transform.forward, and marks the
        /// character grounded.
        /// </summary>
        public virtual void Reset()
		{
			GravityActive = true;
			Velocity = Vector3.zero;
			Grounded = true;
			JustGotGrounded = false;
			CurrentMovement = Vector3.zero;
			CurrentDirection = Vector3.zero;
		}
    }
}
