/*
 * Base for timed player effects. Activate starts a countdown that ProcessUpdate, run once per
 * tick, lowers until StopEffect ends it. Charging effects are instead built up by repeated
 * ActivateCharge calls and activate themselves for the configured duration once the charge reaches
 * maxCharge; without new charges, the charge drains. Init must run first, since subclasses reach
 * the player through the fields it sets.
 */
using UnityEngine;

public abstract partial class Effect
{
    protected PlayerStateManager _playerState;
    protected PlayerItem _playerItem;

    protected bool activate = false;
    /// <summary>
    /// Time left in the current activation, as opposed to duration, the configured length used when
    /// charging completes.
    /// </summary>
    protected float _duration;
    protected float lastCharge;
    protected float currentCharge;

    #region Variables
    public PlayerEffect type;
    protected float duration;
    protected bool isChargingType = false;
    protected float timeBeforeLosingCharge;
    protected float timeBetweenCharge;
    protected float chargeIncrement;
    protected float maxCharge;
    protected float losingSpeed;

    public bool IsActive { get { return activate; } }
    #endregion

    #region Functions
    public virtual void Init(PlayerItem player, PlayerEffect type) {
        this.type = type;
        _playerItem = player;
        _playerState = player.StateManager;
    }

    public virtual void Activate(float duration) 
    {
        activate = true;
        _duration = duration;
    }

    /// <summary>
    /// StopEffect is virtual, so a subclass's own stop behaviour also runs here.
    /// </summary>
    public virtual void Reset() 
    {
        StopEffect();

        lastCharge = 0;
        currentCharge = 0;
    }

    protected void StartCharging() 
    {
        if (!isChargingType)
            return;

        currentCharge = chargeIncrement;
        lastCharge = Time.time;
    }

    public void ActivateCharge(EffectData data) 
    {
        if (data != null)
        {
            // When data is given it overwrites the configuration; null keeps the previous one.
            type = data.type;
            duration = data.duration;
            isChargingType = data.isChargingType;
            if (isChargingType)
            {
                timeBeforeLosingCharge = data.timeBeforeLosingCharge;
                timeBetweenCharge = data.timeBetweenCharge;
                chargeIncrement = data.chargeIncrement;
                maxCharge = data.maxCharge;
                losingSpeed = data.losingSpeed;
            }
        }

        if (!isChargingType)
            return;

        if (activate)
            return;

        // With timeBetweenCharge 0.5 and chargeIncrement 1, calls at 10.0, 10.2 and 10.6 s give
        // charges 1, 1 and 2, because the 10.2 call comes too soon.
        if (Time.time - lastCharge > timeBetweenCharge)
        {
            if (currentCharge == 0)
            {
                StartCharging();
            }
            else 
            {
                currentCharge += chargeIncrement;
                lastCharge = Time.time;
            }
        }
    }

    public virtual void ProcessUpdate() 
    {
        if (activate)
        {
            // An activation with a duration of 0 or less stays on until StopEffect is called.
            if (_duration > 0)
            {
                _duration -= TimeData.TickRate;


                if (_duration <= 0)
                {
                    StopEffect();
                }
            }
        }
        else if (isChargingType && currentCharge > 0)
        {
            if (currentCharge >= maxCharge)
            {
                Activate(duration);
                currentCharge = 0;

            }
            else if (Time.time - lastCharge > timeBeforeLosingCharge)
            {
                // Drains TickRate times losingSpeed each tick, floored at 0.
                currentCharge -= TimeData.TickRate * losingSpeed;
                if (currentCharge <= 0)
                {
                    currentCharge = 0;
                }
            }
        }
    }
    public virtual void StopEffect()
    {
        _duration = 0;
        activate = false;
    }
    #endregion
}
