/*
 * Ball movement controller: on the ground it slows the theoretical velocity by a fixed friction
 * step each tick, and on impact it reacts only to the die flag that ComputeImpact sets.
 */
using UnityEngine;

namespace DralaLio.BallComponent
{
    public class BallController : ItemController
    {
        public BallItem BallComponentManager { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            BallComponentManager = GetComponent<BallItem>();
        }


        protected override void HandleFriction()
        {
            if (!Grounded) return;

            // The step points against the motion and has length TickRate × currentFriction × mass.
            var move = -_theoreticalVelocity.normalized * TimeData.TickRate * currentFriction * mass;

            Vector3 newVelo;
            // A step longer than the current speed would reverse the ball, so velocity is clamped
            // to zero; e.g. speed 3 with step 5 gives zero, while step 1 leaves 2.
            if (move.sqrMagnitude > _theoreticalVelocity.sqrMagnitude)
            {
                newVelo = Vector3.zero;
            }
            else
            {
                newVelo = _theoreticalVelocity + move;
            }

            SetTheoreticalVelocity(newVelo, false);
        }

        public override void ApplyResult(Vector3 appliedVelocity, SpeedState newSpeedState, ComponentManager other)
        {
            if (shouldDie)
            // Die When Hit
            { 
                gameObject.SetActive(false);
                shouldDie = false;
            }
        }
    }
}
