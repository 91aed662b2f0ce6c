/*
 * Lets a player pick up the nearest free PickableObject in range and carry it on carriedHolder,
 * and is enabled only in the SelfNucker game mode. While nothing is carried and the player is not
 * in Spawn, Pickup, Charge or Fall, each process step scans a sphere for the nearest candidate and
 * starts the PickupAnim coroutine. That coroutine moves the object along the distance and height
 * curves over pickupTime and then hooks it to the holder. The player's queue ability is off from
 * the start of a pickup until Drop or Reset turns it back on. Entering Charge, Dash, Fall or Spawn
 * calls Reset.
 */
using MoreMountains.Tools;
using DralaLio.Modifiers;
using DralaLio.Props;
using System.Collections;
using UnityEngine;

namespace DralaLio.PlayerComponents
{
    public class PlayerPickable : CharacterAbility
    {
        /// <summary>
        /// Shared result buffer for the overlap query, so at most 10 hits in range are considered.
        /// </summary>
        Collider[] hitColliders = new Collider[10];
        /// <summary>
        /// Nearest candidate from the latest scan; the next two fields hold the object being
        /// animated and the object being carried.
        /// </summary>
        PickableObject currentPickTarget;
        PickableObject currentPickInProgress;
        PickableObject currentPick;

        public Transform carriedHolder;
        public float pickupRange;
        public LayerMask pickUpLayer;
        public AnimationCurve pickupDistanceOverTime;
        public AnimationCurve pickupHeightOverTime;
        public float pickupTime;


        /// <summary>
        /// A new pickup starts only while this is null, and Reset is what sets it back to null.
        /// </summary>
        public Coroutine pickUpCoroutine;

        public override void Initialization()
        {
            _playerItem.StateManager.GetStateMachine().OnStateChange += OnStateChange;

            if (SingletonMB<GameType>.Instance.gameModeData.multiplayerGameMode == MultiplayerGameMode.SelfNucker)
            {
                AbilityPermitted = true;
            }
            else
            {
                AbilityPermitted = false;
            }

            base.Initialization();
        }

        public override void ProcessAbility()
        {
            if (!AbilityPermitted)
            {
                return;
            }

            if (!IsCarrying() && !_playerItem.IsState(PlayerState.Spawn) && !_playerItem.IsState(PlayerState.Pickup)
                && !_playerItem.IsState(PlayerState.Charge) && !_playerItem.IsState(PlayerState.Fall))
            {
                ScanForPickupable();
                Pickup();
            }
        }  

        void Pickup()
        {
            if (currentPickTarget != null && pickUpCoroutine == null)
            {
                pickUpCoroutine = StartCoroutine(PickupAnim(currentPickTarget));
            }
        }

        void ScanForPickupable()
        {
            int hitCount = Physics.OverlapSphereNonAlloc(transform.position, pickupRange, hitColliders, pickUpLayer);

            PickableObject nearestPickable = null;
            // This starting value never matters: the first valid candidate is taken
            // unconditionally, and only later ones are compared against it.
            float nearestDist = 100f; //big number around
            for (int i = 0; i < hitCount; i++)
            {
                var col = hitColliders[i];

                if (col.GetInstanceID() != this.GetInstanceID())
                {
                    PickableObject currentPickableObject = col.GetComponent<PickableObject>();
                    // Squared distances sort the same way as distances, so no square root is
                    // needed.
                    var currentColDist = (transform.position - currentPickableObject.transform.position).sqrMagnitude;

                    if (!currentPickableObject.isPicked && currentPickableObject.canBePicked)
                    {
                        if (nearestPickable == null)
                        {
                            nearestPickable = currentPickableObject;
                            nearestDist = currentColDist;
                            continue;
                        }

                        if (currentColDist < nearestDist)
                        {
                            nearestPickable = currentPickableObject;
                            nearestDist = currentColDist;
                        }
                    }
                }
               
            }


            // Cleared when no candidate is found, so a target that has left range or become picked
            // is dropped.
            if (nearestPickable != null)
            {
                currentPickTarget = nearestPickable;
            }
            else
            {
                currentPickTarget = null;
            }
        }

        public void TriggerIdoleBoostPause()
        {
            // Acts only when the carried object is an IdolServer.
            if (currentPick != null && currentPick is IdolServer)
            {
                ((IdolServer)currentPick).StartPauseSpeedBoostCoroutine();
            }
        }


        void Drop()
        {
            if (currentPick != null)
            {
                // Turns the queue ability back on, undoing the switch made when the pickup
                // started.
                _playerItem.GetPlayerQueue().AbilityPermitted = true;
                currentPick.ResetHolder();
                currentPick = null;
            }
        }



        IEnumerator PickupAnim(PickableObject pickup)
        {
            currentPickInProgress = pickup;
            pickup.SetHolder(_playerItem);


            // Stays off while the object is being carried, until Drop or Reset turns it back on.
            _playerItem.GetPlayerQueue().AbilityPermitted = false;

            Vector3 startPos = pickup.transform.position;

            float timeSinceStart = 0;
            // With pickupTime 0 this is 0/0, which is NaN; NaN < 1 is false, so the loop is
            // skipped and the object is hooked at once.
            float ratio = timeSinceStart / pickupTime;

            // The height gap is measured once, so later changes in the holder's height do not
            // reshape the arc.
            float heightDif = carriedHolder.position.y - startPos.y;

            while (ratio < 1)
            {
                yield return null;
                // Advances by frame time, not TimeData.TickRate, so the animation follows Unity's
                // frame clock.
                timeSinceStart += Time.deltaTime;
                ratio = timeSinceStart / pickupTime;
                ratio = Mathf.Clamp01(ratio);

                var distOffset = pickupDistanceOverTime.Evaluate(ratio);
                var heightOffset = pickupHeightOverTime.Evaluate(ratio);

                Vector3 newPos = Vector3.Lerp(startPos, carriedHolder.position, distOffset);
                // Height follows its own curve from the start height: with a height gap of 2 and a
                // curve value of 1.2, the object sits 2.4 above its start, above the holder.
                newPos.y = startPos.y + (heightOffset * heightDif);

                pickup.SetPosition(newPos);
            }

            currentPick = pickup;
            currentPickTarget = null;
            pickup.HookToCarrier(carriedHolder);


            // Stands the player up unless they are stunned, picking up or charging; if they are
            // charging, the object is dropped instead.
            if (!_playerItem.IsState(PlayerState.Stun) && !_playerItem.IsState(PlayerState.Pickup) && !_playerItem.IsState(PlayerState.Charge))
            {
                _playerItem.GetPlayerStanding().StandUp();
            }
            else if (_playerItem.IsState(PlayerState.Charge))
            {
                Drop();
            }


            

            currentPickInProgress = null;
        }


        bool IsCarrying()
        {
            return currentPick != null;
        }


        /// <summary>
        /// Handles every stage: it stops the coroutines, releases the scan target, restores the
        /// queue ability and releases a half-animated object, then drops a carried one.
        /// </summary>
        public void Reset()
        {
            // This already ends the pickup coroutine; the handle is still cleared below so that
            // Pickup can start again.
            StopAllCoroutines();

            if (pickUpCoroutine != null)
            {
                StopCoroutine(pickUpCoroutine);
                pickUpCoroutine = null;
            }

            if (currentPickTarget != null)
            {
                currentPickTarget.ResetHolder();
                currentPickTarget = null;
            }

            if (currentPickInProgress != null)
            {
                // The animation turned off the queue ability; Drop sees nothing carried yet.
                _playerItem.GetPlayerQueue().AbilityPermitted = true;
                currentPickInProgress.ResetHolder();
                currentPickInProgress = null;
            }

            Drop();
        }


        private void OnStateChange()
        {
            // Reset runs for Charge, Dash, Fall and Spawn; the other states let any pickup
            // continue.
            switch (_playerItem.StateManager.GetStateMachine().CurrentState)
            {
                case PlayerState.Idle:
                    break;
                case PlayerState.Stun:
                    break;
                case PlayerState.Charge:
                    Reset();
                    break;
                case PlayerState.Dash:
                    Reset();
                    break;
                case PlayerState.Recovery:
                    break;
                case PlayerState.Fall:
                    Reset();
                    break;
                case PlayerState.Queue:
                    break;
                case PlayerState.Spawn:
                    Reset();
                    break;
                case PlayerState.Pickup:
                    break;
                default:
                    break;
            }
        }

        private void OnDestroy()
        {
            _playerItem.StateManager.GetStateMachine().OnStateChange -= OnStateChange;
        }

    }
}
