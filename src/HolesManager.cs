/*
 * Tracks the level's holes by Id and turns a ball or player dropping into one into kills, team
 * points or player points, according to the current mode data. AddHole subscribes
 * ProcessBallFallingInHole to the hole's ball detection event and RemoveHole unsubscribes it, so a
 * hole reports here only after passing through AddHole. The random activation methods pick among
 * qualifying holes and switch on goals or events. ActivateRandomHole keeps a queue of recent goals
 * capped by maxActiveHoles. ResetHoles resets each hole's own state, while Reset only empties the
 * dictionary.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using DralaLio;
using DralaLio.BallComponent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HolesManager
{
    public Dictionary<byte, Hole> Holes;
    private LevelManagerServer levelManager;

    /// <summary>
    /// Read once in the constructor, so a later change to the level's mode data is not seen here.
    /// </summary>
    private MultiplayerModeData gameModeData;

    /// <summary>
    /// Holes switched on as goals by ActivateRandomHole, oldest first; a hole in this list is not
    /// picked again until it has been pushed out.
    /// </summary>
    private List<Hole> LastActivatedHoles;
    public int maxActiveHoles;

    public HolesManager(LevelManagerServer levelManager)
    {
        this.levelManager = levelManager;

        this.gameModeData = levelManager.GameModeData;
        this.Holes = new Dictionary<byte, Hole>();
        this.LastActivatedHoles = new List<Hole>();
    }

    /// <summary>
    /// In modes that use goals, every hole that is not a trap gets BlockHole(true), while traps are
    /// left as they are. It only walks the dictionary, so the holes must be added before this is
    /// called.
    /// </summary>
    public void InitialiseHoles()
    {
        if (gameModeData.useGoal)
        {
            foreach (Hole hole in Holes.Values)
            {
                if (!hole.isTrap)
                    hole.BlockHole(true);
            }
        }
    }

    public void AddHole(Hole hole)
    {
        // A duplicate Id is rejected with a warning and the second hole is not subscribed, so its
        // detections never reach this manager.
        if (!Holes.ContainsKey(hole.Id))
        {
            Holes.Add(hole.Id, hole);
            hole.OnBallDetected += ProcessBallFallingInHole;
        }
        else
            Debug.LogWarning("Can't add hole => Hole Id already exist");
    }

    public void RemoveHole(Hole hole)
    {
        if (Holes.ContainsKey(hole.Id))
        {            
            Holes.Remove(hole.Id);
            hole.OnBallDetected -= ProcessBallFallingInHole;
        }
    }

    public void Tick()
    {
        foreach(Hole hole in Holes.Values)
        {
            hole.Tick();
        }
    }

    public void ProcessBallFallingInHole(ComponentManager ball, Hole hole)
    {
        // The player who last hit the ball; it may be null, and it is used both to withhold points
        // in sided team play and to credit scores.
        PlayerItem lastPlayer = ball.BallImpactDetection.lastImpact;

        bool giveScore = true;
        // Points are withheld when a sport-scored mode sees the ball fall into a trap. They are
        // also withheld in team play on a level with team sides when the last hitter's team
        // differs from the hole's team: a red player sending a ball into a blue hole gives no
        // points.
        if((gameModeData.ComparePointSytem(PointSystem.SCORE_SPORT) && hole.isTrap) || (gameModeData.CompareMultiplayerType(MultiplayerType.TEAM_VS) 
            && SingletonMB<LevelDataHolder>.Instance.GetLevelData().hasSideForTeams && lastPlayer != null && lastPlayer.Team != hole.assignedTeam))
        {
            giveScore = false;
        }

        //Player tomber => Mort
        if (ball is PlayerItem)
        {
            // Achievements are optional: with no achievements manager instance the kill is still
            // processed.
            AchivementsManager achivementManager = SingletonMB<AchivementsManager>.Instance;
            if (achivementManager != null)
            {
                achivementManager.IncrementPlayerKilledInHole();
                if (hole.isTrap)
                    achivementManager.IncrementPlayerKilledInTrap();
            }

            PlayerItem playerItem = (PlayerItem)ball;
            // Any invincibility on the fallen player is ended before the kill is reported.
            playerItem.GetPlayerEffectManager().StopInvincible();

            // The kill counts toward score only when giveScore holds and either the mode scores
            // pool points or kills, or goal kills count as score and this hole is a goal.
            bool killScore = (giveScore && (gameModeData.ComparePointSytem(PointSystem.SCORE_POOL) || gameModeData.ComparePointSytem(PointSystem.KILLS) || (gameModeData.goalKillCountAsScore && hole.isGoal)));

            // The kill credit comes from the fallen player's own impact detection, and the impact
            // history is passed along with it.
            levelManager.ProcessPlayerKilled(playerItem, killReason.HOLE, playerItem.BallImpactDetection.GetImpactToGive(), killScore, ball.BallImpactDetection.impactHistory);

            if (gameModeData.multiplayerGameMode == MultiplayerGameMode.TUTORIAL_GOLF)
            {
                SingletonMB<TutorialManager>.Instance.AddKickPlayer(playerItem.BallImpactDetection.impactHistory.GetLastPlayerKick());
            }
        }
        //Ball Tomber
        else if (ball is BallItem)
        {
            //Drop la balle
            BallItem ballItem = (BallItem)ball;

            //Si la balle doit gagné des point a l'equipe assigné
            if(hole.alwaysGiveToAssignedTeam )
            {
                // A hole tied to a team scores for that team whatever giveScore says; achievements
                // count soccer or tennis points here.
                AchivementsManager achivementManager = SingletonMB<AchivementsManager>.Instance;
                if (achivementManager != null)
                {
                    if (gameModeData.multiplayerGameMode == MultiplayerGameMode.SPORT_BATTLE_SOCCER)
                        achivementManager.IncrementFootballScoredPoint();
                    else if (gameModeData.multiplayerGameMode == MultiplayerGameMode.SPORT_BATTLE_TENNIS)
                        achivementManager.IncrementTennisScoredPoint();
                }

                //Si le dernier a avoir toucher la balle etait de la bonne equipe on point a lui
                if(lastPlayer != null && lastPlayer.Team == hole.assignedTeam)
                {
                    // The last hitter is credited when they are on the hole's team. In any other
                    // case, including no hitter, the team still gets the ball's value with no
                    // player credited and the true flag set.
                    levelManager.AddScoreToTeam(hole.assignedTeam, ballItem.value, lastPlayer, false, ballItem.BallImpactDetection.impactHistory);
                }
                //Sn on point a personne
                else
                {
                    levelManager.AddScoreToTeam(hole.assignedTeam, ballItem.value, null, true, null);
                }
            }
            else if (gameModeData.multiplayerGameMode == MultiplayerGameMode.TUTORIAL_GOLF)
            {
                SingletonMB<TutorialManager>.Instance.AddKickPlayer(ballItem.BallImpactDetection.impactHistory.GetLastPlayerKick());
            }
            else if(giveScore)
            {
                if (gameModeData.ComparePointSytem(PointSystem.SCORE_POOL) || gameModeData.ComparePointSytem(PointSystem.SCORE_SPORT))
                {
                    AchivementsManager achivementManager = SingletonMB<AchivementsManager>.Instance;
                    if (achivementManager != null)
                    {
                        achivementManager.IncrementPoolScoredPoint();
                    }

                    // A ball with an owner scores for that owner's player, and the last hitter is
                    // not considered.
                    BallOwner owner = ballItem.BallOwner;
                    if (owner != null)
                    {
                        owner.GetOwner().PlayerItem.PlayerAddScore(ballItem.value, true, true, true, ballItem.BallImpactDetection.impactHistory);
                    }
                    else if (lastPlayer != null)
                    {
                        // Without an owner, the last hitter scores if goals are off and balls
                        // count as score, or if goals are on and this hole is not a trap.
                        if ((!gameModeData.useGoal && gameModeData.ballCountAsScore) || (gameModeData.useGoal && !hole.isTrap))
                        {
                            lastPlayer.PlayerAddScore(ballItem.value, true, true, true, ballItem.BallImpactDetection.impactHistory);
                        }
                    }
                }
            }

            // Every ball that falls in, scored or not, is despawned and its object deactivated.
            ballItem.Despawn();
            ball.gameObject.SetActive(false);            
        }
    }


    /// <summary>
    /// Picks uniformly among holes that can become goals and are not already among the recent ones,
    /// and returns false when none qualify. Example with maxActiveHoles 2 and recent [A, B]:
    /// picking C turns A off if it is still a goal, drops it, and the list becomes [B, C].
    /// </summary>
    public bool ActivateRandomHole()
    {
        List<Hole> actives = Holes.Values.Where(el => el.CanActivateGoal() && !LastActivatedHoles.Contains(el)).ToList();

        if (actives.Count == 0) 
            return false;
        else
        {
            Hole newHole = actives[Random.Range(0, actives.Count)];

            // Keeps at most maxActiveHoles goals; the oldest is turned off first, unless its
            // lifespan has already closed it.
            if(LastActivatedHoles.Count >= maxActiveHoles)
            {
                if (LastActivatedHoles[0].isGoal)
                    LastActivatedHoles[0].ToogleGoal(false);
                LastActivatedHoles.RemoveAt(0);
            }

            LastActivatedHoles.Add(newHole);
            newHole.ToogleGoal(true);
            return true;
        }
        
    }

    public List<Hole> GetActiveGoals()
    {
        return Holes.Values.Where(el => !el.isGoalBlocked()).ToList();
    }

    public List<Hole> GetActiveHoles()
    {
        return Holes.Values.Where(el => el.CanBeActivated()).ToList();
    }

    public List<Hole> GetActiveTrapHoles()
    {
        return Holes.Values.Where(el => el.ActiveTrapHole()).ToList();
    }

    /// <summary>
    /// Starts a random event on one hole chosen from those that CanBeActivated, and returns false
    /// when none qualify.
    /// </summary>
    public bool ActivateModifierRandomHoleEvent()
    {
        List<Hole> actives = Holes.Values.Where(el => el.CanBeActivated()).ToList();

        if (actives.Count == 0)
            return false;
        else
        {                       
            actives[Random.Range(0, actives.Count)].ToggleRandomEvent(true);
            return true;
        }

    }

    /// <summary>
    /// Candidates here are holes not already flagged to trigger an event, rather than those that
    /// CanBeActivated.
    /// </summary>
    public bool ActivateRandomHoleEvent()
    {
        List<Hole> actives = Holes.Values.Where(el => !el.shouldTriggerEvent).ToList();

        if (actives.Count == 0)
            return false;
        else
        {
            actives[Random.Range(0, actives.Count)].ToggleRandomEvent(true);
            return true;
        }
        
    }

    /// <summary>
    /// True as soon as any hole reports the position inside it; false when there are no holes.
    /// </summary>
    public bool IsInsideHole(Vector3 pos)
    {
        foreach (Hole hole in Holes.Values) {
            if(hole.IsInside(pos))
                return true;
        }

        return false;
    }

    public bool IsBallFallingInAnyHole()
    {
        foreach (Hole hole in Holes.Values)
        {
            if (hole.HasBallFallingInside())
                return true;
        }

        return false;
    }

    /// <summary>
    /// Keeps the holes registered and resets each one, whereas Reset below forgets them all.
    /// </summary>
    public void ResetHoles()
    {
        foreach (Hole hole in Holes.Values)
        {
            hole.Reset();
        }
    }

    public void Reset()
    {
        Holes.Clear();
    }

}
