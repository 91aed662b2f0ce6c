/*
 * Acts as a button pressed when a ball or player collides with it at a speed-state priority above
 * 0. A press runs a one-second timeline on the level tick: the detector collider turns off at
 * once, onPressed fires after 8/60 s, and the collider returns at the end, which also accepts the
 * next press. Both the press and the later release are sent through the level's sender.
 */
using DralaLio;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ButtonController : MonoBehaviour
{
    public byte Id;

    public UnityEvent onPressed;
    public UnityEvent onRelease;

    [SerializeField] private float delayBetween;
    [SerializeField] private Collider detector;

    LevelManagerServer levelManager;

    EventSystemTrigger pressedEvents;

    float delayCounter;
    bool pressed;

    public void Start()
    {
        levelManager = SingletonMB<LevelManagerServer>.Instance;
        levelManager.OnTick += Tick;

        // One frame is 1/60 of the duration, giving event times 0, about 0.133 and 1.0 s.
        float duration = 1;
        float timePerFrame = duration / 60f;
  
        pressedEvents = new EventSystemTrigger(duration, new Dictionary<float, Action>()
        {
            {timePerFrame * 0,  DisableCollider },
            {timePerFrame * 8, InvokeOnPressed },
            {timePerFrame * 60, EnableCollider }
        });
    }

    void ButtonPressed()
    {
        // Ignores repeat presses until EnableCollider clears the flag at the end of the timeline.
        if (pressed)
            return;

        pressed = true;
        pressedEvents.Start();
        levelManager.Sender.ButtonController_UpdateState(Id, true);
    }

    void Tick()
    {
        if (!pressed)
            return;

        // While the release countdown runs, the timeline does not advance. With delayBetween 2,
        // the release comes about 2 s after onPressed and the collider returns about 3 s after the
        // press.
        if(delayCounter > 0)
        {
            delayCounter -= TimeData.TickRate;
            if (delayCounter <= 0)
            {
                delayCounter = 0;

                InvokeOnRelease();
                levelManager.Sender.ButtonController_UpdateState(Id, false);
            }
        }
        else
        {
            pressedEvents.Update(TimeData.TickRate);
        }

    }


    void InvokeOnPressed()
    {
        if(onPressed != null)
        {
            onPressed.Invoke();
            // The release countdown is armed only when onPressed is assigned; a delay of zero
            // releases on the next tick.
            delayCounter = Mathf.Max(delayBetween, TimeData.TickRate);
        }
    }

    void EnableCollider() 
    {
        pressed = false;
        if (detector == null)
            return;
        detector.enabled = true;
    }

    void DisableCollider()
    {
        if (detector == null)
            return;
        detector.enabled = false;
    }

    void InvokeOnRelease()
    {
        onRelease?.Invoke();
    }

    #region Callbacks
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Ball") || collision.gameObject.CompareTag("Player")) 
        {
            if(collision.gameObject.GetComponent<ComponentManager>().BallSpeedState.priority > 0) 
            {
                ButtonPressed();
            }
        }
    }
    #endregion
}
