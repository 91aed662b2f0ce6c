// Stand-in for MoreMountains.Tools.MMStateMachine<T> (MoreMountains Tools): holds one state of the
// enum T and the one before it. ChangeState to the state already held does nothing (no change, no
// OnStateChange), as MoreMountains documents; otherwise the current state becomes PreviousState,
// the new one CurrentState, then OnStateChange is raised. triggerEvents is kept but nothing in this
// code listens for state-change events, so none are sent.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMStateMachine<T> where T : struct
    {
        public delegate void OnStateChangeDelegate();

        public OnStateChangeDelegate OnStateChange;

        public GameObject Target;
        public bool TriggerEvents;

        public T CurrentState { get; protected set; }
        public T PreviousState { get; protected set; }

        public MMStateMachine(GameObject target, bool triggerEvents)
        {
            Target = target;
            TriggerEvents = triggerEvents;
        }

        public virtual void ChangeState(T newState)
        {
            if (EqualityComparer<T>.Default.Equals(newState, CurrentState))
            {
                return;
            }
            PreviousState = CurrentState;
            CurrentState = newState;
            OnStateChange?.Invoke();
        }
    }
}
