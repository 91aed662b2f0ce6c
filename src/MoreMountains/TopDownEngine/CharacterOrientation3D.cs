using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.TopDownEngine
{	
	/// <summary>
	/// Add this ability to your character and it'll be able to face move left or right, depending on the horizontal axis
	/// </summary>
	[MMHiddenProperties("AbilityStartFeedbacks", "AbilityStopFeedbacks")]
	[AddComponentMenu("TopDown Engine/Character/Abilities/Character Orientation 3D")]
	public class CharacterOrientation3D : CharacterAbility 
	{
		/// if this is false, no rotation will occur
		[Tooltip("if this is false, no rotation will occur")]
		public bool CharacterRotationAuthorized = true;

		/// the possible modes to use to determine character orientation
		public enum RotationModes { None, MovementDirection, WeaponDirection, Both }
		/// the possible speeds settings
		public enum RotationSpeeds { Instant, Smooth, SmoothAbsolute }

		[Header("Rotation Mode")]
		/// whether the character should face movement direction, weapon direction, or both, or none
		[Tooltip("whether the character should face movement direction, weapon direction, or both, or none")]
		public RotationModes RotationMode;

		[Header("Movement Direction")]
		/// If this is true, we'll rotate our model towards the direction
		[Tooltip("If this is true, we'll rotate our model towards the direction")]
		public bool ShouldRotateToFaceMovementDirection = true;
        /// the current rotation mode
        [Tooltip("the current rotation mode")]
		[MMCondition("ShouldRotateToFaceMovementDirection", true)]
		public RotationSpeeds MovementRotationSpeed;
		/// the speed at which to rotate towards direction (smooth and absolute only)
		[Tooltip("the speed at which to rotate towards direction (smooth and absolute only)")]
		[MMCondition("ShouldRotateToFaceMovementDirection", true)]
		public float RotateToFaceMovementDirectionSpeed = 10f;
		/// the threshold after which we start rotating (absolute mode only)
		[Tooltip("the threshold after which we start rotating (absolute mode only)")]
		[MMCondition("ShouldRotateToFaceMovementDirection", true)]
		public float AbsoluteThresholdMovement=.5f;
        [MMReadOnly]
        /// the direction of the model
        [Tooltip("the direction of the model")]
        public Vector3 ModelDirection;
        [MMReadOnly]
        /// the direction of the model in angle values
        [Tooltip("the direction of the model in angle values")]
        public Vector3 ModelAngles;

		[Header("Forced Rotation")]
        /// whether the character is being applied a forced rotation
        [Tooltip("whether the character is being applied a forced rotation")]
        public bool ForcedRotation;
		/// the forced rotation applied by an external script
		[Tooltip("the forced rotation applied by an external script")]
		[MMCondition("ForcedRotation", true)]
		public Vector3 ForcedRotationDirection;

		protected Quaternion _tmpRotation;
		protected Quaternion _newMovementQuaternion;
		protected Vector3 _lastMovement = Vector3.zero;
		protected Vector3 _currentDirection;

		/// <summary>
		/// At the end of the Process phase, orients the character towards its model and movement direction
		/// </summary>
		public override void ProcessAbility()
		{
			// The target rotation is computed first and applied second. While rotation is
			// unauthorized, targets set by Face are not applied either.
			if (CharacterRotationAuthorized)
			{
				RotateToFaceMovementDirection();
				RotateModel();
			}
		}

		/// <summary>
		/// Rotates the character to face where it's going (speed depends on rotation speed settings.
		/// </summary>
		protected virtual void RotateToFaceMovementDirection()
		{
			if (!ShouldRotateToFaceMovementDirection)
			{
				return;
			}
			// When the mode excludes movement, _newMovementQuaternion keeps its value, so
			// RotateModel goes on applying the last target, including one set by Face.
			if ((RotationMode != RotationModes.MovementDirection) && (RotationMode != RotationModes.Both))
			{
				return;
			}

            // A forced rotation replaces the controller's direction for every speed setting.
            _currentDirection = ForcedRotation ? ForcedRotationDirection : _controller.CurrentDirection;
            
			if (MovementRotationSpeed == RotationSpeeds.Instant)
            {
                // LookRotation needs a non-zero vector. On zero input the previous target is kept.
                if (_currentDirection != Vector3.zero)
                {
                    _newMovementQuaternion = Quaternion.LookRotation(_currentDirection);
                }				
			}

			if (MovementRotationSpeed == RotationSpeeds.Smooth)
            {
                if (_currentDirection != Vector3.zero)
                {
                    // we rotate our model to match our new direction
                    _tmpRotation = Quaternion.LookRotation(_currentDirection);
                    // t is deltaTime × speed, so at 60 fps and speed 10 each frame covers about a
                    // sixth of the remaining angle. Slerp clamps t above 1, which makes the turn
                    // instant.
                    _newMovementQuaternion = Quaternion.Slerp(_model.transform.rotation, _tmpRotation, Time.deltaTime * RotateToFaceMovementDirectionSpeed);                    
                }
			}

			if (MovementRotationSpeed == RotationSpeeds.SmoothAbsolute)
			{
                // A normalized vector has magnitude 1, or 0 for a near-zero vector, so any
                // threshold between 0 and 1 only skips zero input.
                if (_currentDirection.normalized.magnitude >= AbsoluteThresholdMovement)
				{
					// _lastMovement keeps the last direction, so the model keeps turning toward it
					// after input stops.
					_lastMovement = _currentDirection;
				}
				if (_lastMovement != Vector3.zero)
				{
					_tmpRotation = Quaternion.LookRotation(_lastMovement);
					_newMovementQuaternion = Quaternion.Slerp(_model.transform.rotation, _tmpRotation, Time.deltaTime * RotateToFaceMovementDirectionSpeed);
				}
			}

			// Read before RotateModel applies the new rotation, so these values reflect the
			// previous rotation.
			ModelDirection = _model.transform.forward.normalized;
			ModelAngles = _model.transform.eulerAngles;
		}

		/// <summary>
		/// Rotates the character's model
		/// </summary>
		protected virtual void RotateModel()
		{            
			_model.transform.rotation = _newMovementQuaternion;
		}

        /// <summary>
        /// Orients the character towards the specified direction, instantly
        /// </summary>
		public virtual void Face(Character.FacingDirections direction)
		{
			// Only sets the target; the model turns when RotateModel next runs. Values other than
			// these four leave the target unchanged.
			switch(direction)
			{
				case Character.FacingDirections.East:
				_newMovementQuaternion = Quaternion.LookRotation(Vector3.right);
				break;
				case Character.FacingDirections.North:
				_newMovementQuaternion = Quaternion.LookRotation(Vector3.forward);
				break;
				case Character.FacingDirections.South:
				_newMovementQuaternion = Quaternion.LookRotation(Vector3.back);
				break;
				case Character.FacingDirections.West:
				_newMovementQuaternion = Quaternion.LookRotation(Vector3.left);
				break;
			}
		}
	}
}
