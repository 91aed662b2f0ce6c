/*
 * Base for balls and players: it holds a pair of colliders kept from hitting each other,
 * observable properties other components listen to, lazily cached sibling components, and whoever
 * is currently kicking it. Collisions are forwarded to the ImpactManager singleton, and Reset
 * returns the object to a still, active state. Subclasses supply the rolling, invincibility and
 * kicked queries.
 */
using DralaLio.BallComponent;
using DralaLio.PlayerComponents;
using UnityEngine;

public abstract class ComponentManager : MonoBehaviour
{
    /// <summary>
    /// Both colliders must be assigned, because Awake pairs them and the enable and disable methods
    /// always touch both.
    /// </summary>
    public Collider firstCollider;
    public Collider secondCollider;
    [Space]
    [Header("Visual")]
    public GameObject model;

    /// <summary>
    /// Both are set together through SetKicker, which keeps the flag true exactly when a kicker is
    /// stored.
    /// </summary>
    public bool gettingKicked;
    public PlayerKick gettingKickedBy;

    #region Property_Variables
    public Property<bool> Property_Burn = new();
    public Property<SpeedState> Property_SpeedState = new();
    public PropertyEvent<float> Property_WallCollision = new();
    public PropertyEvent<float> Property_BallCollision = new();
    public PropertyEvent Property_InvincibleImpact = new();
    public PropertyEvent Property_TakeImpact = new();
    public PropertyEvent Property_StopKicked = new();

    public PropertyEvent<TransformStruct> Property_Impact = new();
    #endregion

    #region Component_Accessor
    /// <summary>
    /// Each accessor below looks its component up on this GameObject on first use and caches it.
    /// While the component is missing, the lookup repeats and returns null, and the setter can
    /// supply one directly.
    /// </summary>
    private BallImpactDetection _ballImpactDetection;
    private ItemController _itemController;
    private BallSpeedState _ballSpeedState;
    private AimPrediction _aimPrediction;
    private BallSize _ballSize;

    public BallImpactDetection BallImpactDetection
    {
        get
        {
            if (_ballImpactDetection == null)
            {
                _ballImpactDetection = GetComponent<BallImpactDetection>();
            }

            return _ballImpactDetection;
        }
        set
        {
            _ballImpactDetection = value;
        }
    }

    public ItemController ItemController
    {
        get
        {
            if (_itemController == null)
            {
                _itemController = GetComponent<ItemController>();
            }

            return _itemController;
        }
        set
        {
            _itemController = value;
        }
    }

    public BallSpeedState BallSpeedState
    {
        get
        {
            if (_ballSpeedState == null)
            {
                _ballSpeedState = GetComponent<BallSpeedState>();
            }

            return _ballSpeedState;
        }
        set
        {
            _ballSpeedState = value;
        }
    }

    public AimPrediction AimPrediction
    {
        get
        {
            if (_aimPrediction == null)
            {
                _aimPrediction = GetComponent<AimPrediction>();
            }

            return _aimPrediction;
        }
        set
        {
            _aimPrediction = value;
        }
    }

    public BallSize BallSize
    {
        get
        {
            if (_ballSize == null)
            {
                _ballSize = GetComponent<BallSize>();
            }

            return _ballSize;
        }
        set
        {
            _ballSize = value;
        }
    }
    #endregion

    public byte Id { get; protected set; }

    #region MonoBehaviour
    /// <summary>
    /// Subclasses that override Awake need to call this so the two colliders keep ignoring each
    /// other.
    /// </summary>
    protected virtual void Awake() 
    {
        Physics.IgnoreCollision(firstCollider, secondCollider);
    }
    #endregion

    #region ResetFunction
    /// <summary>
    /// Colliders come back first, and velocity is zeroed before ItemController.Reset; the
    /// GameObject is activated last, after its parts are reset.
    /// </summary>
    public virtual void Reset(bool shiel = true)
    {
        EnableColliders();
        AimPrediction.Reset();
        BallImpactDetection.Reset();
        BallSpeedState.ChangeState(SpeedState.IDLE);
        ItemController.SetTheoreticalVelocity(Vector3.zero);
        ItemController.Reset();

        gameObject.SetActive(true);
    }
    #endregion

    public void DisableColliders() 
    {
        firstCollider.enabled = false;
        secondCollider.enabled = false;
    }

    public void EnableColliders() 
    {
        firstCollider.enabled = true;
        secondCollider.enabled = true;
    }

    public void Burn() 
    {
        Property_Burn.Value = true;
    }

    public void UnBurn() 
    {
        Property_Burn.Value = false;
    }

    /// <summary>
    /// ClosestPoint returns the point itself when it lies inside, and Unity's Vector3 equality
    /// tolerates tiny differences; only the first collider is tested.
    /// </summary>
    public bool IsInside(Vector3 point) 
    {
        return (firstCollider.ClosestPoint(point) == point);
    }

    /// <summary>
    /// The base only turns the colliders off; subclasses can add to it.
    /// </summary>
    public virtual void Fall() 
    {
        DisableColliders();
    }

    #region OnCollision
    public void OnCollisionEnter(Collision collision)
    {
        // Does nothing when no ImpactManager instance exists.
        SingletonMB<ImpactManager>.Instance?.CollisionEnter(this, collision);
    }

    public void OnCollisionStay(Collision collision)
    {
        SingletonMB<ImpactManager>.Instance?.CollisionStay(this, collision);
    }
    #endregion

    public void SetKicker(PlayerKick kicker) 
    {
        if (kicker == null) 
        {
            gettingKicked = false;
            gettingKickedBy = null;
        }
        else
        {
            gettingKicked = true;
            gettingKickedBy = kicker;
        }
    }

    #region Functions
    public abstract bool IsRolling();

    public abstract bool IsInvincible();


    public abstract bool IsGettingKicked();
    #endregion
}
