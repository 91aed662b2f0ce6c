using BrunoMikoski.AnimationSequencer;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Server-side trap door: keeps a platform over a hole and syncs its open/closed state to clients
/// on the level tick.
/// </summary>
public class TrapDoor : MonoBehaviour
{
    private PropertyEvent<bool> closedEvent = new PropertyEvent<bool>();

    public byte Id;
    public Hole hole;
    public GameObject platform;
    public Coroutine closingCoroutineBis;
    public bool closed;
    bool shouldBeClosed;
    float timer;

    private LevelManagerServer levelManager;

    private void Start()
    {
        levelManager = SingletonMB<LevelManagerServer>.Instance;
        levelManager.OnTick += Tick;

        // On blocke le hole
        hole.isBlocked = true;

        shouldBeClosed = true;
    }

    private void Tick()
    {
        // A disabled door has no listener: a state change waits until it is enabled again.
        if (!isActiveAndEnabled)
            return;

        // A state change waits while the hole is animating a fall, so the collider is not switched
        // mid-animation.
        if (shouldBeClosed != closed)
        {
            // Si la platform doit etre close, on la ferme apres la fin de l'animation du hole
            if(hole.IsAnimatingFall)
            {
                return;
            }

            // Firing the event runs OnCloseChanged, which enables the hole collider only while
            // open and starts the platform delay.
            closed = shouldBeClosed;
            closedEvent.Fire(closed);
        }
        else
        {
            // After a change, the platform's visibility follows the closed state once 0.2 s of
            // ticks have passed.
            if(timer > 0)
            {
                timer -= TimeData.TickRate;
                if(timer <= 0)
                {
                    // On desactive la platform
                    timer = 0;
                    platform.SetActive(closed);
                }
            }
        }
    }

    private void OnCloseChanged(bool closed)
    {
        hole.myCollider.enabled = !closed;
        // Delays showing or hiding the platform by 0.2 s, counted down in Tick by
        // TimeData.TickRate.
        timer = 0.2f;

        // Notfie les client que le state a changé
        levelManager.Sender.TrapDoor_UpdateState(Id, closed);
    }

    //Utils
    public void StartOpening()
    {
        shouldBeClosed = false;
    }

    public void StartClosing()
    {
        shouldBeClosed = true;
    }

    public void StartClosingCoroutineBis()
    {
        // Only one toggle coroutine is started; the field is never cleared here, so later calls do
        // nothing.
        if(closingCoroutineBis == null)
        {
            closingCoroutineBis = StartCoroutine(TogglePlatform());
        }
    }

    public IEnumerator TogglePlatform()
    {
        // Waits until the hole's fall animation is over
        yield return new WaitUntil(() => !hole.IsAnimatingFall);
        platform.SetActive(closed);
    }

    public void OnEnable()
    {
        // Subscribed in OnEnable and removed in OnDisable so a disabled door stops reacting and
        // notifying clients.
        closedEvent.AddEvent(OnCloseChanged, this, false);
    }

    public void OnDisable()
    {
        closedEvent.RemoveEvent(OnCloseChanged);
    }
}
