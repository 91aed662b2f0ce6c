/*
 * Registers itself with the level's bouncer manager at Start. When Bounce is called it plays a
 * sound and a scale animation, and GetRadius exposes the capsule size.
 */
using BrunoMikoski.AnimationSequencer;
using FMODUnity;
using UnityEngine;

public class Bouncer : MonoBehaviour
{
    [SerializeField] private AnimationSequencerController bounce; 
    Vector3 originalScale;

    public EventReference bouncerSound;

    private CapsuleCollider collider;

    public float bouncerForce = 0.5f;

    private SoundPlayer _soundPlayer;

    public SoundPlayer SoundPlayer
    {
        get
        {
            if (_soundPlayer == null)
            {
                _soundPlayer = GetComponent<SoundPlayer>();
            }

            return _soundPlayer;
        }
        set
        {
            _soundPlayer = value;
        }
    }

    
    private BouncersManager bouncersManager;
    
    public void Start()
    {
        bouncersManager = SingletonMB<LevelManagerServer>.Instance.BouncersManager;
        collider = GetComponent<CapsuleCollider>();
        // Captured before any animation runs, so Bounce can restart from the rest scale even while
        // a previous bounce is still playing.
        originalScale = transform.localScale;
        bouncersManager.AddBouncer(this);
    }


    public void Bounce()
    {
        transform.localScale = originalScale;
        SoundPlayer.PlaySound(bouncerSound.Guid);
        bounce.Play();
    }

    /// <summary>
    /// Returns the radius in the collider's local units, not scaled by the transform, or 0 when no
    /// CapsuleCollider was found.
    /// </summary>
    public float GetRadius() 
    {
        if (collider != null)
        {
            return collider.radius;
        }
        return 0;
    }
}
