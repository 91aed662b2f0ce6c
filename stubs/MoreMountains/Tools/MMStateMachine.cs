// Stand-in for MoreMountains.Tools.MMStateMachine<T> (MoreMountains Tools): holds one state of the
// enum T and the one before it. ChangeState to the state already held does nothing (no change, no
// OnStateChange), as MoreMountains documents; otherwise the current state becomes PreviousState,
// the new one CurrentState, then OnStateChange is raised. The target and triggerEvents given to the
// constructor are not kept: nothing reads them, and nothing listens for state-change events.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMStateMachine<T> where T : struct
    {
        public delegate void OnStateChangeDelegate();

        public OnStateChangeDelegate OnStateChange;

        public T CurrentState { get; protected set; }
        public T PreviousState { get; protected set; }

        public MMStateMachine(GameObject target, bool triggerEvents)
        {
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
