/*
 * Decides who wins a collision between two items and tracks which player gets credit for a ball's
 * motion. ComputeImpact gets the winner from BallSpeedState, flags the loser to die or be stunned,
 * and hands the winner's credit to the loser through SetLastImpact. Tick drops that credit once
 * the item slows to the threshold. ImpactHistory keeps a list of impact points for the credited
 * owner and one snapshot of the previous owner's list, and it starts a new list whenever AddImpact
 * sees the credit change.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaLio.BallComponent
{
    public class BallImpactDetection : MonoBehaviour
    {
        public PlayerItem lastImpact;
        public ImpactHistory impactHistory;
        /// <summary>
        /// With the default of 0, Tick clears the credit only once speed is exactly zero.
        /// </summary>
        public float minimumVelocityToLoseLastImpact = 0;

        public delegate void ImpactEvent(PlayerItem impact);
        public ImpactEvent OnSetImpact;

        protected ComponentManager componentManager;
        
        public void Awake()
        {
            // AddImpact reads credit through this back-reference, so it has to be set before any
            // impact is recorded.
            impactHistory.ballImpactDetection = this;
            impactHistory.previousHistory = null;
        }

        public void Tick()
        {
            if(lastImpact == null)  return;

            // Credit is lost once speed drops to or below the threshold; e.g. with threshold 2,
            // speed 1.5 resets lastImpact and the history.
            if (GetComponentManager().ItemController.GetCurrentVelocity().magnitude <= minimumVelocityToLoseLastImpact)
            {
                ResetLastImpact();
            }
        }

        /// <summary>
        /// Returns the result of ComputeWinnerOfImpact: positive means hit1 won and negative means
        /// hit2 won. Zero means no winner (hit2 inactive, a draw, or teammates in 2 VS 2), and then
        /// both out values are null.
        /// </summary>
        public static int ComputeImpact(ComponentManager hit1, ComponentManager hit2, out ComponentManager winner, out ComponentManager looser)
        {
            if (!hit2.gameObject.activeSelf)
            {
                winner = null;
                looser = null;
                return 0;
            }

            int impact = BallSpeedState.ComputeWinnerOfImpact(hit1, hit2);

            // if its a draw - computation will be the next frame
            if (impact == 0)
            {
                // On a draw between a player and a ball, the ball still takes the player's credit,
                // which is the player itself when it has none.
                if (hit2 is PlayerItem && hit1 is BallItem)
                {
                    hit1.BallImpactDetection.SetLastImpact(hit2.BallImpactDetection.GetImpactToGive());
                }
                else if (hit2 is BallItem && hit1 is PlayerItem)
                {
                    hit2.BallImpactDetection.SetLastImpact(hit1.BallImpactDetection.GetImpactToGive());
                }

                winner = null;
                looser = null;
                return 0;
            }

            // If in 2 VS 2 mode, Players from the same team can't be winner/looser
            if (SingletonMB<GameType>.Instance.gameModeData.CompareMultiplayerType(MultiplayerType.FFA_2VS2))
            {
                var player1 = hit1 as PlayerItem;
                if (player1 != null)
                {
                    var player2 = hit2 as PlayerItem;
                    if (player2 != null && player1.Team == player2.Team)
                    {
                        winner = null;
                        looser = null;
                        return 0;
                    }
                }
            }

            if (impact > 0)
            {
                winner = hit1;
                looser = hit2;
            }
            else
            {
                winner = hit2;
                looser = hit1;
            }

            // A winner in FadeOut kills the loser instead of stunning it; a stun needs a player
            // loser that is not invincible and a winner priority above 0.
            if (winner.BallSpeedState.CompareSpeedState(SpeedState.FadeOut))
            {
                looser.ItemController.shouldDie = true;
            }
            // Will Stun Looser
            else if(looser is PlayerItem looserItem ) // Stun
            {
                if (!looserItem.GetPlayerEffectManager().IsInvincible())
                {
                    // Stun
                    if (winner.BallSpeedState.priority > 0)
                    {
                        looser.ItemController.shouldBeStun = true;
                    }
                }
            }

            // Balls are never invincible, so a losing ball always takes the winner's credit.
            if (!looser.IsInvincible())
            {
                looser.BallImpactDetection.SetLastImpact(winner.BallImpactDetection.GetImpactToGive());
            }

            return impact;
        }

        public void SetLastImpact(ComponentManager impact)
        {
            // Self-credit is ignored so an item can't be its own last impact; a manager that is
            // not a PlayerItem sets lastImpact to null through the cast, and the event still
            // fires.
            if (impact == null || impact == GetComponentManager()) return;//if lastImpact == null -> the ball is shootted or is at his origin place then the ball have no impact

            lastImpact = impact as PlayerItem;
            if (OnSetImpact != null)
                OnSetImpact(lastImpact);
        }

        public void ResetLastImpact()
        {
            lastImpact = null;
            impactHistory.Reset();
        }

        public void Reset()
        {
            ResetLastImpact();
        }
      
        /// <summary>
        /// The credit passed on is the stored last impact, else this item itself when it is a
        /// player, else null; e.g. a ball nobody has touched gives null.
        /// </summary>
        public PlayerItem GetImpactToGive()
        {
            if (lastImpact == null)
            {
                var player =  GetComponentManager() as PlayerItem;
                if (player != null)
                {
                    return player;
                } 
            }

            if (lastImpact != null)
            {
                return lastImpact;
            }

            return null;
        }

        public ComponentManager GetComponentManager()
        {
            if (componentManager == null)
            {
                componentManager = GetComponent<ComponentManager>();
            }
            return componentManager;
        }
    }
        
    
    /// <summary>
    /// Keeps at most one previous level, because the constructor always nulls previousHistory, so
    /// the snapshot made in Initialise never links further back.
    /// </summary>
    [System.Serializable]
    public class ImpactHistory
    {
        public float startingTime;
        [SerializeField]
        public ImpactHistory previousHistory;
        public BallImpactDetection ballImpactDetection;
        public List<Impacts> impacts = new List<Impacts>();
        public PlayerItem owner;

        [System.Serializable]
        public class Impacts
        {
            public BallImpactType type;
            public Vector3 pos;
            public Vector3 dir;
            public PlayerItem player;
            public bool kick;
            
            public Impacts(BallImpactType type, Vector3 pos,Vector3 dir, PlayerItem player = null,bool kick = false)
            {
                this.type = type;
                this.pos = pos;
                this.player = player;
                this.dir = dir;
                this.kick = kick;
            }
        }

        public void Reset()
        {
            startingTime = 0;
            impacts.Clear();
            previousHistory = null;
            owner = null;
        }

        public ImpactHistory(float startingTime, List<Impacts> impacts, PlayerItem owner)
        {
            this.startingTime = startingTime;
            this.impacts = impacts;
            this.owner = owner;
            this.previousHistory = null;
        }

        public void Initialise(float time,Vector3 pos,Vector3 dirAfterImpact, PlayerItem player, bool kick = false)
        {
            // The old list is handed to the snapshot and a fresh list replaces it, so the two
            // histories don't share entries.
            previousHistory = new ImpactHistory(startingTime, impacts, owner);
            owner = player;
            impacts = new List<Impacts>
            {
                new Impacts(BallImpactType.Player,pos,dirAfterImpact,player,kick)
            };
            startingTime = time;

            if (SingletonMB<GameType>.Instance.gameModeData.CompareMultiplayerType(MultiplayerType.FFA_2VS2))
                if (previousHistory.owner != null)
                    if (owner.Team != previousHistory.owner.Team)
                        owner.ActionsData.AddAction(PlayerActionType.Teammate, this, null);
        }

        public PlayerItem GetLastPlayerKick()
        {
            // Searches only the current owner's list, newest first; entries added by AddImpact
            // never carry kick.
            for (int i = impacts.Count-1; i >= 0; i--)
            {
                if (impacts[i].kick)
                {
                    return impacts[i].player;
                }
            }
            return null;
        }
        public void AddImpact(Vector3 pos,Vector3 dirAfterImpact, BallImpactType ballImpactType)
        {
            var impact= ballImpactDetection.GetImpactToGive();
            // A change of credited player starts a new history at this point, and the given impact
            // type is dropped and recorded as Player.
            if (owner != impact)
            {
                Initialise(Time.time, pos, dirAfterImpact, impact);
                return;
            }
            
            // For the same owner, the impact is appended without a player and without kick.
            impacts.Add(new Impacts(ballImpactType,pos,dirAfterImpact));
        }
        
        public enum BallImpactType
        {
           Player,Ball,Wall,Hole
        }
    }
}
