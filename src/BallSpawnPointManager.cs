/*
 * Gathers every ball spawn point and tube (BallSpawner) in the scene, hands out free ones at
 * random, and respawns players. Init must run before the queries: it fills both lists with
 * FindObjectsOfType, takes the golden-ball point out of the general list and caches the game data.
 * RespawnPlayerAfterDelay waits for the mode's respawn delay and then retries every frame until a
 * free PlayerSpawnPoint exists. The player is then either teleported there and reset, or handed to
 * a random tube. When no tube is free, SpawnPlayerInRandomTube starts another delayed respawn.
 */
using System.Collections;
using System.Collections.Generic;
using DralaLio.Config.Settings;
using UnityEngine;

public class BallSpawnPointManager : SingletonMB<BallSpawnPointManager>
{
    public List<BallSpawnPoint> ballSpawnPoints;
    public List<BallSpawner> tubes;
    /// <summary>
    /// Set by Init from a point flagged GoldenBallSpawnPoint. If several are flagged, the last one
    /// found is kept.
    /// </summary>
    public BallSpawnPoint goldenBallSpawnPoint;

    private GameGeneralData gameGeneralData;
    private MultiplayerModeData gameModeData;

    public void Init()
    {
        ballSpawnPoints = new List<BallSpawnPoint>(FindObjectsOfType<BallSpawnPoint>());
        tubes = new List<BallSpawner>(FindObjectsOfType<BallSpawner>());

        for (int i = 0; i < ballSpawnPoints.Count; i++)
        {
            // The golden point is taken out of ballSpawnPoints, so GetRandomSpawnPoint never
            // returns it.
            if(ballSpawnPoints[i].GoldenBallSpawnPoint)
            {
                goldenBallSpawnPoint = ballSpawnPoints[i];
                ballSpawnPoints.RemoveAt(i);
            }
        }
        
        // These cached references are read by the respawn coroutine, which needs Init to have run
        // first.
        gameGeneralData = SingletonMB<GameType>.Instance.gameGeneralData;
        gameModeData = SingletonMB<GameType>.Instance.gameModeData;
    }

    public void RespawnPlayerAfterDelay(PlayerItem player)
    {
        StartCoroutine(RespawnPlayerAfterDelayCoroutine(player));
    }

    IEnumerator RespawnPlayerAfterDelayCoroutine(PlayerItem player)
    {
        float timerBeforeTryRespawn = gameModeData.respawnDelay;

        yield return new WaitForSeconds(timerBeforeTryRespawn);

        bool canSpawn = true;
        // Each pass of the loop runs in one frame. The loop stops once a spawn has been chosen.
        while (canSpawn)
        {
            // Spawn points are collected again on every pass, because their availability changes
            // from frame to frame.
            List<PlayerSpawnPoint> playerSpawnPoints = new List<PlayerSpawnPoint>(FindObjectsOfType<PlayerSpawnPoint>());

            for (int i = 0; i < playerSpawnPoints.Count; i++)
            {
                // An occupied point is removed. Stepping i back keeps the loop on the element that
                // moved into its slot.
                if(!playerSpawnPoints[i].CanSpawnInArea())
                {
                    playerSpawnPoints.RemoveAt(i);
                    i--;
                    continue;
                }
                else if (gameModeData.CompareMultiplayerType(MultiplayerType.Teams) && SingletonMB<LevelDataHolder>.Instance.GetLevelData().hasSideForTeams && player.Player.Team != playerSpawnPoints[i].teamAssigned)
                {
                    // In teams mode, on levels with sides, a point assigned to another team is
                    // also dropped.
                    playerSpawnPoints.RemoveAt(i);
                    i--;
                }
            }

            if (playerSpawnPoints.Count >= 1)
            {
                // Random.Range with ints excludes the upper bound, so with 3 free points the pick
                // is 0, 1 or 2.
                int chosenSpawnpointId = Random.Range(0, playerSpawnPoints.Count);
                Vector3 spawnpointPosition = playerSpawnPoints[chosenSpawnpointId].transform.position;

                // In the tube path the chosen point's position is not used, because the tube is
                // picked on its own.
                if (gameGeneralData.respawnWithTube)
                {
                    SpawnPlayerInRandomTube(player);
                    canSpawn = false;
                }
                else
                {
                    player.transform.position = spawnpointPosition;
                    canSpawn = false;
                }
            }
            
            // Only the teleport path resets the player and leaves at once. In the tube path
            // canSpawn is false, so the loop ends after the next yield.
            if(canSpawn == false && !gameGeneralData.respawnWithTube)
            {
                player.Reset();
                break;
            }

            // With no free point, the loop waits one frame and searches again.
            yield return null;
        }
    }

    public void SpawnPlayerInRandomTube(PlayerItem player)
    {
        BallSpawner tube = null;
        
        // On levels with team sides, only tubes assigned to the player's team are considered.
        if (SingletonMB<LevelDataHolder>.Instance.GetLevelData().hasSideForTeams)
        {
            tube = GetRandomTubeForTeam(player.Team);
        }
        else
        {
            tube = GetRandomTube();
        }

        if (tube != null)
        {
            tube.StartPlayerSpawn(player);
        }
        else
        {
            // When no tube is free, the whole respawn sequence starts again, including the full
            // respawn delay.
            RespawnPlayerAfterDelay(player);
        }
    }

    /// <summary>
    /// Retourne un BallSpawnPoint aléatoire disponible. (Si null, il n'y en a pas)
    /// </summary>
    /// <returns></returns>
    public BallSpawnPoint GetRandomSpawnPoint()
    {
        List<BallSpawnPoint> ballSpawnPoints = GetAvailableSpawnPoint();
        if (ballSpawnPoints.Count == 0) return null;

        // The upper bound is exclusive, so every available point has an equal chance.
        int random = Random.Range(0, ballSpawnPoints.Count);
        return ballSpawnPoints[random];
    }

    /// <summary>
    /// Retourne un BallSpawner aléatoire disponible. (Si null, il n'y en a pas)
    /// </summary>
    /// <returns></returns>
    public BallSpawner GetRandomTube()
    {
        List<BallSpawner> availableTubes = GetAvailableTubes();
        if (availableTubes.Count == 0) return null;

        int random = Random.Range(0, availableTubes.Count);
        return availableTubes[random];
    }
    
    /// <summary>
    /// Retourne un BallSpawner aléatoire disponible correspondant à la team.(Si null, il n'y en a pas)
    /// </summary>
    /// <returns></returns>
    public BallSpawner GetRandomTubeForTeam(Team team)
    {
        List<BallSpawner> availableTubes = GetAvailableTubesFromTeam(team);
        if (availableTubes.Count == 0) return null;

        int random = Random.Range(0, availableTubes.Count);
        return availableTubes[random];
    }

    /// <summary>
    /// Retourne la liste de tout les BallSpawnPoint disponibles.
    /// </summary>
    /// <returns></returns>
    public List<BallSpawnPoint> GetAvailableSpawnPoint()
    {
        List<BallSpawnPoint> availableSpawnPoint = new List<BallSpawnPoint>();
        for (int i = 0; i < ballSpawnPoints.Count; i++)
        {
            if (ballSpawnPoints[i].CanSpawnInArea())
            {
                availableSpawnPoint.Add(ballSpawnPoints[i]);
            }
        }

        return availableSpawnPoint;
    }

    /// <summary>
    /// Retourne la liste de tout les BallSpawner disponibles.
    /// </summary>
    /// <returns></returns>
    public List<BallSpawner> GetAvailableTubes()
    {
        List<BallSpawner> availableTubes = new List<BallSpawner>();
        for (int i = 0; i < tubes.Count; i++)
        {
            var canSpawnInArea = tubes[i].CanSpawnInArea();
            var hasPrespawned = tubes[i].HasPrespawned();

            // A tube counts as available only when its area is clear and it has nothing
            // prespawned.
            if (canSpawnInArea && !hasPrespawned)
            {
                availableTubes.Add(tubes[i]);
            }
        }

        return availableTubes;
    }

    /// <summary>
    /// Retourne la liste de tout les BallSpawner DISPONIBLES pour la team.
    /// </summary>
    /// <param name="team"></param>
    /// <returns></returns>
    public List<BallSpawner> GetAvailableTubesFromTeam(Team team)
    {
        List<BallSpawner> availableTubes = new List<BallSpawner>();
        for (int i = 0; i < tubes.Count; i++)
        {
            var hasPrespawned = tubes[i].HasPrespawned();
            
            // These are the same rules as for GetAvailableTubes, plus a matching teamAssigned.
            if (tubes[i].CanSpawnInArea() && tubes[i].teamAssigned == team && !hasPrespawned)
            {
                availableTubes.Add(tubes[i]);
            }
        }

        return availableTubes;
    }

    /// <summary>
    /// Retourne la liste de tout les BallSpawner de team.
    /// </summary>
    /// <param name="team"></param>
    /// <returns></returns>
    public List<BallSpawner> GetAllTubesFromTeam(Team team)
    {
        List<BallSpawner> teamTubes = new List<BallSpawner>();
        for (int i = 0; i < tubes.Count; i++)
        {
            // This is filtered by team only, so occupied and prespawned tubes are included.
            if (tubes[i].teamAssigned == team)
            {
                teamTubes.Add(tubes[i]);
            }
        }

        return teamTubes;
    }

    /// <summary>
    /// Retourne la liste de tout les BallSpawner.
    /// </summary>
    /// <returns></returns>
    public List<BallSpawner> GetAllTubes()
    {
        // This returns the manager's own list, not a copy, so changes made by the caller affect
        // later queries.
        return tubes;
    }
}
