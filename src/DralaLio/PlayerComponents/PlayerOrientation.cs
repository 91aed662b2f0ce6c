/*
 * Keeps the player's model turned toward the controller's movement direction and offers calls that
 * set its facing directly. On each process step, when rotation is authorized,
 * RotateToFaceMovementDirection builds a target yaw from the controller's current direction while
 * keeping the model's own pitch and roll, and RotateModel applies it; ModelDirection and
 * ModelAngles are refreshed either way. The target quaternion persists between steps, so the last
 * yaw is held while there is no movement, and SetRotation, Reset and ResetRotationOnStandUp work
 * by changing it. Player state changes switch rotation on or off.
 */
using MoreMountains.Tools;
using UnityEngine;

namespace DralaLio.PlayerComponents
{
    public class PlayerOrientation : CharacterAbility
    {
        [Header("Rotation Mode")]
        /// if this is false, no rotation will occur
        [Tooltip("if this is false, no rotation will occur")]
        public bool CharacterRotationAuthorized = true;

        [Header("Movement Direction")]
        [MMReadOnly]
        /// the direction of the model
        [Tooltip("the direction of the model")]
        public Vector3 ModelDirection;
        [MMReadOnly]
        /// the direction of the model in angle values
        [Tooltip("the direction of the model in angle values")]
        public Vector3 ModelAngles;

        protected Quaternion _tmpRotation;
        protected Vector3 _lastMovement = Vector3.zero;
        protected Vector3 _currentDirection;
        /// <summary>
        /// Target rotation kept across steps; with a zero movement direction its yaw carries over
        /// unchanged.
        /// </summary>
        protected Quaternion _newMovementQuaternion;

        public override void Initialization()
        {
            _playerItem.StateManager.GetStateMachine().OnStateChange += OnStateChange;


            base.Initialization();
        }

        /// <summary>
        /// Every frame, processes the necessary orientation steps
        /// </summary>
        public override void ProcessAbility()
        {
            if (CharacterRotationAuthorized)
            {
                RotateToFaceMovementDirection();
                RotateModel();
            }
            // Updated even while rotation is blocked, so readers always see the current pose.
            ModelDirection = _model.transform.forward.normalized;
            ModelAngles = _model.transform.eulerAngles;
        }

        /// <summary>
        /// Makes the character face the movement direction
        /// </summary>
        protected void RotateToFaceMovementDirection()
        {
            _currentDirection = _controller.CurrentDirection;

            if (_currentDirection != Vector3.zero)
            {
                _newMovementQuaternion = Quaternion.LookRotation(_currentDirection);
            }
            // Only the yaw comes from the movement direction; the model's current x and z angles
            // are copied in, so any tilt is kept.
            _newMovementQuaternion = Quaternion.Euler(_model.transform.rotation.eulerAngles.x, _newMovementQuaternion.eulerAngles.y, _model.transform.rotation.eulerAngles.z);

        }

        /// <summary>
        /// Applies the calculated rotation to the character
        /// </summary>
        protected void RotateModel()
        {
            _model.transform.rotation = _newMovementQuaternion;
        }

        /// <summary>
        /// Forces the character to make it face the specified direction
        /// </summary>
        /// <param name="facingDirection"></param>
        public void SetRotation(Character.FacingDirections facingDirection)
        {
            // Sets only the target rotation, which appears on the next authorized process step and
            // lasts until the controller reports a non-zero direction. Values not listed leave the
            // target as it was.
            switch (facingDirection)
            {
                case Character.FacingDirections.North:
                    _newMovementQuaternion = Quaternion.LookRotation(Vector3.forward);
                    break;
                case Character.FacingDirections.South:
                    _newMovementQuaternion = Quaternion.LookRotation(Vector3.back);
                    break;
                case Character.FacingDirections.East:
                    _newMovementQuaternion = Quaternion.LookRotation(Vector3.right);
                    break;
                case Character.FacingDirections.West:
                    _newMovementQuaternion = Quaternion.LookRotation(Vector3.left);
                    break;
            }
        }

        /// <summary>
        /// Makes the character look at a specified point
        /// </summary>
        /// <param name="target"></param>
        public void LookAt(Vector3 target)
        {
            // Measured from this component's transform, with the world z difference becoming the
            // 2D y axis.
            Vector3 targetDirectionNotNormalized = target - this.transform.position;
            Vector2 targetDirection = new Vector2(targetDirectionNotNormalized.x, targetDirectionNotNormalized.z);
            LookAtDirection(targetDirection);
        }

        /// <summary>
        /// Makes the character look in a specified direction
        /// </summary>
        /// <param name="direction"></param>
        public void LookAtDirection(Vector2 direction)
        {
            // SignedAngle counts counter-clockwise as positive, while Unity's yaw turns clockwise
            // when seen from above, hence the negation. For direction (1, 0), meaning world +x,
            // the angle is -90 and the yaw is 90, facing +x. The target rotation is left alone, so
            // the next authorized RotateModel replaces this.
            float angle = Vector2.SignedAngle(Vector2.up, direction);
            _model.transform.eulerAngles = new Vector3(0f, -angle, 0f);
        }

        /// <summary>
        /// Resets the model's rotation
        /// </summary>
        public void Reset()
        {
            _model.transform.rotation = _newMovementQuaternion = Quaternion.identity;
        }

        public void ResetRotationOnStandUp()
        {
            // With no movement direction, keeps only the current yaw and drops pitch and roll.
            // Writing the target as well stops the next RotateModel from undoing the change.
            Quaternion newRotation = _controller.CurrentDirection == Vector3.zero ? Quaternion.Euler(0, _model.transform.eulerAngles.y, 0) : Quaternion.LookRotation(_controller.CurrentDirection);

            _model.transform.rotation = _newMovementQuaternion = newRotation;
        }

        private void OnStateChange()
        {
            PlayerState currentState = _playerItem.CurrentState();
            _playerItem.PreviousState();

            // States not listed here, such as Fall, leave the flag as it was.
            switch (currentState)
            {
                case PlayerState.Idle:
                    CharacterRotationAuthorized = true;
                    break;
                case PlayerState.Stun:
                    CharacterRotationAuthorized = false;
                    break;
                case PlayerState.Charge:
                    CharacterRotationAuthorized = false;
                    break;
                case PlayerState.Dash:
                    CharacterRotationAuthorized = false;
                    break;
                case PlayerState.Recovery:
                    CharacterRotationAuthorized = true;
                    break;
                case PlayerState.Queue:
                    CharacterRotationAuthorized = true;
                    break;
                case PlayerState.Spawn:
                    CharacterRotationAuthorized = false;
                    break;
                case PlayerState.Pickup:
                    CharacterRotationAuthorized = false;
                    break;
                default:
                    break;
            }
        }

        private void OnDestroy()
        {
            _playerItem.StateManager.GetStateMachine().OnStateChange -= OnStateChange;
        }
    }
}
