/*
 * Runs actions at set times after Start, driven by the delta passed to Update; once the timer
 * passes Duration it resets and goes idle.
 */
using System;
using System.Collections.Generic;

public class EventSystemTrigger
{

    public float Duration;
    public Dictionary<float, Action> Events;

    float _timer;
    private bool isActive = false;

    float _lastTriggredEventTime;

    public EventSystemTrigger(float duration, Dictionary<float, Action> events)
    {
        Duration = duration;
        Events = events;
    }

    public void Start()
    {
        _timer = 0;
        // Starting at -1 lets an event at time 0 fire on the first Update.
        _lastTriggredEventTime = -1;
        isActive = true;
    }

    /// <summary>
    /// DeltaTime must be given in other for the class to work
    /// </summary>
    /// <param name="deltaTime"></param>
    public void Update(float deltaTime)
    {
        if (!isActive)
            return;

        _timer += deltaTime;

        foreach (KeyValuePair<float, Action> evt in Events)
        {
            float evtTime = evt.Key;

            // At most one event fires per Update: the first in enumeration order whose time the
            // timer has strictly passed and that lies after the last one fired. An event
            // enumerated after a later-timed one is therefore skipped for good.
            if (_timer > evtTime && evtTime > _lastTriggredEventTime)
            {
                _lastTriggredEventTime = evtTime;
                evt.Value.Invoke();
                break;
            }
        }

        // This is checked after the loop, so an event at exactly Duration still fires on the
        // Update that resets.
        if (_timer > Duration)
        {
            Reset();
        }
    }

    public void Reset()
    {
        _timer = 0;
        _lastTriggredEventTime = -1;
        isActive = false;
    }
}
