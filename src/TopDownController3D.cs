using UnityEngine;

/// <summary>
/// Add this class to a character so it can be controlled from a script
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(CharacterController))]
[AddComponentMenu("TopDown Engine/Character/Core/TopDown Controller 3D")]
public class TopDownController3D : MonoBehaviour
{
    /// the possible velocity transfer methods when jumping
    public enum VelocityTransferOnJump
    {
        NoTransfer,
        InitialVelocity,
        FloorVelocity,
        Relative
    }

    /// the possible update modes
    public enum UpdateModes { Update, FixedUpdate }

    [MoreMountains.Tools.MMReadOnly]
    [Tooltip("the current velocity in units/second")]
    public Vector3 Velocity;
    [MoreMountains.Tools.MMReadOnly]
    [Tooltip("whether or not the character is grounded")]
    public bool Grounded;
    [MoreMountains.Tools.MMReadOnly]
    [Tooltip("whether or not the character got grounded this frame")]
    public bool JustGotGrounded;
    [MoreMountains.Tools.MMReadOnly]
    [Tooltip("the current movement of the character")]
    public Vector3 CurrentMovement;
    [MoreMountains.Tools.MMReadOnly]
    [Tooltip("the direction the character is going in")]
    public Vector3 CurrentDirection;

    [Header("Gravity")]

    [Tooltip("the current gravity to apply to our character (negative goes down, positive goes up, higher value, higher acceleration)")]
    /// the current gravity to apply to our character (negative goes down, positive goes up, higher value, higher acceleration)
    public float Gravity = 40f;
    [Tooltip("whether or not the gravity is currently being applied to this character")]
    /// whether or not the gravity is currently being applied to this character
    public bool GravityActive = true;

    /// private variables

    protected Vector3 _positionLastFrame;
    protected bool _groundedLastFrame = false;

    [Header("Settings")]

    [Tooltip("how the velocity should be affected when jumping from a moving ground")] 
    /// how the velocity should be affected when jumping from a moving ground
    public VelocityTransferOnJump VelocityTransferMethod = VelocityTransferOnJump.FloorVelocity;

    [Header("Movement")]

    [Tooltip("the maximum vertical velocity the character can have while falling")]
    /// the maximum vertical velocity the character can have while falling
    public float MaximumFallSpeed = 20f;

    protected Transform _transform;
    protected CharacterController _characterController;

    protected Vector3 _groundNormal = Vector3.zero;
    protected Vector3 _lastGroundNormal = Vector3.zero;
    protected Vector3 _frameVelocity = Vector3.zero;
    protected Vector3 _hitPoint = Vector3.zero;
    /// <summary>
    /// Starts at infinity, so the first contact always counts as far from the previous one.
    /// </summary>
    protected Vector3 _lastHitPoint = new Vector3(Mathf.Infinity, 0f, 0f);

    protected Vector3 _newVelocity;
    protected Vector3 _lastHorizontalVelocity;
    protected Vector3 _newHorizontalVelocity;
    
    protected Vector3 _motion;
    protected Vector3 _idealVelocity;
    protected Vector3 _horizontalVelocityDelta;

    protected float _stickyOffset;

    protected virtual void Awake()
    {
        _characterController = GetComponent<CharacterController>();
        _transform = transform;
        CurrentDirection = transform.forward;
    }

    /// <summary>
    /// Only these steps run each tick. The velocity helpers below run only if an override of
    /// ProcessUpdate calls them.
    /// </summary>
    public void Tick()
    {
        // we check if we're grounded 
        CheckIfGrounded();
        // we apply friction to the ground, or the platform we're standing upon
        HandleFriction();
        // we determine our new direction
        DetermineDirection();
        // we call our various abilities' processing methods
        ProcessUpdate();
    }

    /// <summary>
    /// Position at frame end is the baseline ComputeNewVelocity uses to turn displacement into
    /// Velocity.
    /// </summary>
    protected virtual void LateUpdate()
    {
        // we store our position at the end of the frame
        _positionLastFrame = transform.position;
    }

    protected virtual void ProcessUpdate() { }

    protected virtual void AddInput()
    {
        _idealVelocity = CurrentMovement;

        if (VelocityTransferMethod == VelocityTransferOnJump.FloorVelocity)
        {
            _idealVelocity += _frameVelocity;
            // Floor velocity is added only horizontally.
            _idealVelocity.y = 0;
        }

        if (Grounded)
        {
            Vector3 tempVelocity = Vector3.Cross(Vector3.up, _idealVelocity);
            // On ground, the desired velocity is laid onto the slope plane at the same speed.
            // Crossing with up gives a horizontal perpendicular, and crossing that with the ground
            // normal brings it back along the slope. On flat ground the direction is unchanged.
            _idealVelocity = Vector3.Cross(tempVelocity, _groundNormal).normalized * _idealVelocity.magnitude;
        }

        _newVelocity = _idealVelocity;

        // Input never gives a grounded character upward velocity.
        _newVelocity.y = Grounded ? Mathf.Min(_newVelocity.y, 0) : _newVelocity.y;
    }

    protected virtual void ComputeVelocityDelta()
    {
        _motion = _newVelocity * TimeData.TickRate;

        _horizontalVelocityDelta.x = _motion.x;
        _horizontalVelocityDelta.y = 0;
        _horizontalVelocityDelta.z = _motion.z;

        // When going down a ramp you end up floating a small bit above the ground if you don't do this
        _stickyOffset = Mathf.Max(_characterController.stepOffset, _horizontalVelocityDelta.magnitude);

        if (Grounded)
        {
            // Pushes down by the larger of stepOffset and this tick's horizontal step. Example:
            // stepOffset 0.3 with a 0.5 step pushes down 0.5.
            _motion -= _stickyOffset * Vector3.up;
        }
    }

    protected virtual void ComputeNewVelocity()
    {
        _lastHorizontalVelocity.x = _newVelocity.x;
        _lastHorizontalVelocity.y = 0;
        _lastHorizontalVelocity.z = _newVelocity.z;

        // With a zero tick rate, Velocity keeps its previous value.
        if (TimeData.TickRate != 0)
        {
            Velocity = (_transform.position - _positionLastFrame) / TimeData.TickRate;
        }

        _newHorizontalVelocity.x = Velocity.x;
        _newHorizontalVelocity.y = 0;
        _newHorizontalVelocity.z = Velocity.z;

        if (_lastHorizontalVelocity == Vector3.zero)
        {
            Velocity.x = 0;
            Velocity.z = 0;
        }
        else
        {
            // Projects the actual horizontal displacement onto the intended one, clamped to 0..1.
            // Against a wall this gives 0, so Velocity never exceeds or reverses the intended
            // horizontal velocity. Example: intended (4,0,0) and actual (2,0,1) give 8/16=0.5, so
            // Velocity becomes (2,0,0).
            float projectedNewVelocity = Vector3.Dot(_newHorizontalVelocity, _lastHorizontalVelocity) /
                                         _lastHorizontalVelocity.sqrMagnitude;
            Velocity = _lastHorizontalVelocity * Mathf.Clamp01(projectedNewVelocity) + Velocity.y * Vector3.up;
        }

        // Downward speed beyond the intended vertical velocity is replaced by the intended value.
        if ((Velocity.y < _newVelocity.y - 0.001) && (Velocity.y < 0))
        {
            Velocity.y = _newVelocity.y;
        }
    }

    protected virtual void StickToTheGround()
    {
        // On leaving the ground, this undoes the sticky offset so stepping off an edge does not
        // drop the character by it.
        if (Grounded && !IsGroundedTest())
        {
            Grounded = false;
            _transform.position += _stickyOffset * Vector3.up;
            return;
        }
        if (!Grounded && IsGroundedTest())
        {
            Grounded = true;
        }
    }

    protected virtual void DetermineDirection()
    {
        // Zero movement keeps the previous facing.
        if (CurrentMovement.magnitude > 0)
        {
            CurrentDirection = CurrentMovement.normalized;
        }
    }

    protected virtual void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Only upward-facing contacts met while moving down can become the ground normal, and only
        // if more upward than the current one.
        if (hit.normal.y > 0)
        {
            if (hit.normal.y > _groundNormal.y && hit.moveDirection.y < 0)
            {
                if ((hit.point - _lastHitPoint).sqrMagnitude > 0.001 || _lastGroundNormal == Vector3.zero)
                {
                    _groundNormal = hit.normal;
                }
                else
                {
                    _groundNormal = _lastGroundNormal;
                }

                _hitPoint = hit.point;
                _frameVelocity = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Returns true if the object should be grounded    
    /// </summary>
    public virtual bool IsGroundedTest()
    {
        // Contacts whose normal has y at or below 0.01, such as near-vertical walls, do not count
        // as ground.
        return (_groundNormal.y > 0.01);
    }

    /// <summary>
    /// Checks if the character is grounded or not
    /// </summary>
    protected virtual void CheckIfGrounded()
    {
        // Compares against last tick's value, so this is true for exactly one tick after landing,
        // provided Tick runs once per tick.
        JustGotGrounded = (!_groundedLastFrame && Grounded);
        _groundedLastFrame = Grounded;
    }

    protected virtual void HandleFriction()
    {
    }

    /// <summary>
    /// Allows you to change the movement of the character
    /// </summary>
    /// <param name="movement">Movement.</param>
    public void SetMovement(Vector3 movement)
    {
        CurrentMovement = movement;
    }

    /// <summary>
    /// Use this to reset the characters movement, usually called when respawning your character
    /// </summary>
    public virtual void Reset()
    {
        // Direction is zeroed and stays zero until nonzero movement is set.
        GravityActive = true;
        Velocity = Vector3.zero;
        Grounded = true;
        JustGotGrounded = false;
        CurrentMovement = Vector3.zero;
        CurrentDirection = Vector3.zero;
    }
}
