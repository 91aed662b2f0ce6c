/*
 * Keeps one player's goal, kill, life and money counters and a running final score. GetScore works
 * out the current score from the mode: zero in Battle, the summed kills and/or goals of everyone
 * on the team in team modes, or this player's own counts otherwise. The point system decides which
 * counters count. UpdateScore adds the current score to finalScore.
 */
using System.Collections.Generic;
using DralaLio.Config.Settings;
using UnityEngine;

public class PlayerStats
{
    private IPlayerMatch player;
    
    public int goal = 0;
    public int kills = 0;

    public int lives = 0;
    public int money = 0;
    public bool HasLives => lives > 0;
    public float timeOfDeath = 0f;
    
    public int finalScore = 0;

    public PlayerStats(IPlayerMatch playerMatch)
    {
        player = playerMatch;
    }

    public void Reset()
    {
        
    }

    public void UpdateScore()
    {
        // This adds rather than assigns, so calling it twice for one round counts that round
        // twice.
        finalScore += GetScore();
    }
    
    public int GetScore()
    {
        int score = 0;
        MultiplayerModeData modData = SingletonMB<GameType>.Instance.gameModeData;

        if (SingletonMB<GameType>.Instance.gameModeData.multiplayerGameMode == MultiplayerGameMode.Battle)
        {
            return 0;
        }
        else if (modData.CompareMultiplayerType(MultiplayerType.Teams))
        {
            // The team comes from the setup data, and the list includes this player too, so every
            // teammate gets the same team score.
            List<PlayerItem> playersTeam = SingletonMB<LevelManagerServer>.Instance.GetPlayersFromTeam(player.SetupData.teamSetupData);
            for (int i = 0; i < playersTeam.Count; i++)
            {
                // Kills count under KillOnly, GoalAndKill, or when goalKillCountAsScore is set.
                // For example, 3 kills and 2 goals under GoalAndKill give 5.
                if(modData.ComparePointSytem(PointSystem.KillOnly) || modData.ComparePointSytem(PointSystem.GoalAndKill) || modData.goalKillCountAsScore)
                {
                    score += playersTeam[i].Stats.kills;
                }

                if(modData.ComparePointSytem(PointSystem.GoalOnly) || modData.ComparePointSytem(PointSystem.GoalAndKill))
                {
                    score += playersTeam[i].Stats.goal;
                }
            }
        }
        else
        {
            if (modData.ComparePointSytem(PointSystem.KillOnly) || modData.ComparePointSytem(PointSystem.GoalAndKill) || modData.goalKillCountAsScore)
            {
                score += kills;
            }
            if (modData.ComparePointSytem(PointSystem.GoalOnly) || modData.ComparePointSytem(PointSystem.GoalAndKill))
            {
                score += goal;
            }
        }

        return score;
    }

    public void SetLives(int lives)
    {
        this.lives = lives;
    }

    public void DecreaseLives()
    {
        lives -= 1;
        // The death time is recorded in seconds of Time.time, so it is measured in scaled game
        // time.
        timeOfDeath = Time.time;
    }
}
