/*
 * Keeps a running total of points per player across rounds and turns each round's outcome into
 * round points. At the end of a round, SetFinalScore writes finalScore on each player's stats
 * according to the mode's scoring system. ComputeEndOfRound then adds those points into scores,
 * and CheckIfGameIsOver and GetFinalOrder read the totals. Initialization must run before the
 * scoring methods, because they use the level manager it stores; on the first round it also gives
 * each human player a starting score of zero. While isTieBreaker is set, the players property
 * returns only those at the original max score, so every scoring step that reads it narrows to
 * them. Loading a menu scene resets the totals and destroys the client and server singletons.
 */
using DralaLio.BallComponent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : SingletonMB<GameManager>
{
    [Tooltip("the target frame rate for the game")]
    public int TargetFrameRate = 300;
    public GameType gameType;

    /// <summary>
    /// Counts finished rounds. Only EndOfRound raises it, and only in the pool preset; Reset sets
    /// it back to 0, which IsFirstRound reads.
    /// </summary>
    private int roundsCount;

    /// <summary>
    /// Cumulative score per player Id; replacement bots never get an entry.
    /// </summary>
    public Dictionary<byte, int> scores = new Dictionary<byte, int>();

    //true if the game mode is a tie breaker game
    public bool isTieBreaker;

    //true if a player has reached te maximum score > gamemodedata.maxscore
    public bool maxScoreReached;

    //Current players in the level
    private List<PlayerMatch> _players;

    //Players that reached the limit score (only in tie breaker mode)
    private List<PlayerMatch> _tiePlayers;

    //Players that reached the limit score (only in tie breaker mode)
    public List<PlayerMatch> TieBreakerPlayers;

    /// <summary>
    /// In tie-break mode the getter builds a new list on each call, holding only players whose
    /// total has reached the original mode's max score; a player with no scores entry, such as a
    /// replacement bot, is left out. Example: max 10 and totals {1:10, 2:7} give only player 1.
    /// Outside tie-break it returns the stored list itself.
    /// </summary>
    [SerializeField]
    public List<PlayerMatch> players
    {
        get {
            if (isTieBreaker)
            {
                List<PlayerMatch> list = new List<PlayerMatch>();
                for (int i = 0; i < _players.Count; i++)
                {
                    if (scores.ContainsKey(_players[i].PlayerId) && scores[_players[i].PlayerId] >= gameType.originalGameModeData.maxScore)
                    {
                        list.Add(_players[i]);
                    }
                }
                return list;
            }
            return _players;
        }
        set { _players = value; }
    }

    private LevelManagerServer levelManager;

    protected void Start()
    {
        Application.targetFrameRate = TargetFrameRate;
        gameType = GameType.Instance;

        Reset();
    }

    /// <summary>
    /// Only the first round replaces the player list, clears both end flags and adopts the level's
    /// game type; later rounds keep the existing totals. A score entry is added only for a human
    /// player who has none, so anyone already present keeps their total. Every call, first round or
    /// not, sends the current scores out as the initial ranking.
    /// </summary>
    public void Initialization(LevelManagerServer levelManager)
    {
        this.levelManager = levelManager;

        if (IsFirstRound)
        {
            players = levelManager.PlayersMatch;
            maxScoreReached = false;
            isTieBreaker = false;
            gameType = levelManager.GameType;

            for (int i = 0; i < players.Count; i++)
            {
                if (!players[i].isReplacementBot && !scores.ContainsKey(players[i].PlayerId))
                {
                    scores.Add(players[i].PlayerId, 0);
                }
            }
        }

        levelManager.Sender.UpdateScore(scores, UpdateScoreEventType.INITIALCLASSEMENT);
    }

    /// <summary>
    /// Replaces the stored list; in tie-break mode the players getter still filters it on each
    /// read.
    /// </summary>
    public void UpdatePlayerMatch(List<PlayerMatch> newPlayers)
    {
        players = newPlayers;
    }

    /// <summary>
    /// reset the scores
    /// </summary>
    public void Reset()
    {
        // Time scale goes back to 1 along with the totals, round count and end flags; the player
        // list and game type are kept.
        Time.timeScale = 1;

        scores.Clear();
        roundsCount = 0;

        maxScoreReached = false;
        isTieBreaker = false;
    }

    /// <summary>
    /// Context-menu helper that logs each player's Id next to the score their stats report.
    /// </summary>
    [ContextMenu("GetFinalScore")]
    public void GetFinalScorePreview()
    {
        for (int i = 0; i < players.Count; i++)
        {
            Debug.Log(players[i].PlayerId + " : " + players[i].PlayerStats.GetScore());
        }
    }
    
    /// <summary>
    /// Each human's stats are updated first, then points are granted according to the mode's
    /// scoring system. A scoring system that matches none of the branches below leaves finalScore
    /// unchanged here.
    /// </summary>
    public void SetFinalScore()
    {
        MultiplayerModeData modeData = gameType.gameModeData;

        for (int i = 0; i < players.Count; i++)
        {
            // Le bot ne met pas a jour ses stats
            if(!players[i].isReplacementBot)
                players[i].PlayerStats.UpdateScore();
        }

        // The golf tutorial stops here, after the stat update but before any points are granted.
        if(SingletonMB<GameType>.Instance.gameModeData.multiplayerGameMode == MultiplayerGameMode.TUTORIAL_GOLF)
        {
            return;
        }

        // On calcule les points selon le type de score de la game type
        if (modeData.CompareScoringSytem(ScoringSystem.DEATHORDER))
        {
            if (modeData.CompareMultiplayerType(MultiplayerType.TEAM_VS))
            {
                SetDeathOrderPointsTeam();
            }
            else
            {
                SetDeathOrderPoints();
            }
        }
        else if (modeData.CompareScoringSytem(ScoringSystem.PODIUM))
        {
            SetPodiumPoints();
        }
        else if(modeData.CompareScoringSytem(ScoringSystem.WIN) || modeData.CompareScoringSytem(ScoringSystem.SURVIVOR))
        {
            // Win and survivor modes give 1 to the last player with lives and, in team play, to
            // every human on that player's team. All other humans get 0, and everyone gets 0 when
            // no player has lives left.
            IPlayerMatch winner = levelManager.GetLastPlayerWithLives();

            for (int i = 0; i < players.Count; i++)
            {
                if (!players[i].isReplacementBot)
                {
                    if (winner != null && (winner == players[i] || (modeData.CompareMultiplayerType(MultiplayerType.TEAM_VS) && winner.Team == players[i].Team)))
                    {
                        players[i].PlayerStats.finalScore = 1;
                    }
                    else
                    {
                        players[i].PlayerStats.finalScore = 0;
                    }
                }
            }
        }
    }

    //return finalscore Dictionary (byte, int)
    public Dictionary<byte, int> GetFinalScore()
    {
        MultiplayerModeData modeData = gameType.gameModeData;

        // Reads from the level's full player list, not from the tie-break filtered one. Without a
        // team panel the key is the player Id, so Ids must be unique among humans, since Add
        // throws on a repeated key.
        Dictionary<byte, int> finalScore = new Dictionary<byte, int>();
        foreach (PlayerMatch player in levelManager.PlayersMatch)
        {
            if (!player.isReplacementBot)
            {
                // With a team score panel, each playing team gets one entry keyed by team number,
                // holding the final score of its first listed player.
                if (modeData.CompareMultiplayerType(MultiplayerType.TEAM_VS) && modeData.displayTeamScorePanel)
                {
                    if (player.Team != Team.NotDefined && !finalScore.ContainsKey((byte)player.Team))
                    {
                        finalScore.Add((byte)player.Team, player.PlayerStats.finalScore);
                    }
                }
                else
                {
                    finalScore.Add(player.PlayerId, player.PlayerStats.finalScore);
                }
            }
        }
        return finalScore;
    }

    private Dictionary<byte, int> GetEarnedMoney()
    {
        Dictionary<byte, int> _money = new Dictionary<byte, int>();
        foreach (PlayerItem player in levelManager.PlayersItem)
        {
            _money.Add(player.Id, player.Stats.money);
        }
        return _money;
    }

    #region GetScore
    /// <summary>
    /// Ranks players by death time. The last player with lives gets 3, and the others get rising
    /// points that start at 4 minus the player count, with the earliest death getting the fewest.
    /// Example with four humans: deaths at 5s, 9s and 12s get 0, 1 and 2, and the survivor gets 3;
    /// with three humans the two deaths get 1 and 2.
    /// </summary>
    private void SetDeathOrderPoints()
    {
        List<IPlayerMatch> woPlayersMatches = new List<IPlayerMatch>(players);
        int howManyPlayersAreDead = woPlayersMatches.Count;
        // With this starting value the latest death below the survivor ends on 2 whenever there is
        // a survivor: 4 players give 0, 1, 2, and 2 players give 2.
        int pointGranted = 4 - woPlayersMatches.Count;
        for (int i = 0; i < woPlayersMatches.Count; i++)
        {
            // Only the first replacement bot found is dropped, and it raises the starting points
            // by one, as if there were one player fewer.
            if(((PlayerMatch)woPlayersMatches[i]).isReplacementBot)
            {
                woPlayersMatches.RemoveAt(i);
                pointGranted++;
                howManyPlayersAreDead--;
                break;
            }
        }

        IPlayerMatch firstPlayerWithLife = levelManager.GetLastPlayerWithLives();

        // With nobody left with lives, every player is ranked by death time, so with four players
        // the latest death receives 3.
        if (firstPlayerWithLife != null)
        {
            ((PlayerMatch)firstPlayerWithLife).PlayerStats.finalScore = 3;
            woPlayersMatches.Remove(firstPlayerWithLife);
            howManyPlayersAreDead--;
        }

        //s'occupe des cas : 3eme,2eme 3eme
        for (int i = 0; i < howManyPlayersAreDead; i++)
        {
            //calculer point gagné par les autres
            if(!((PlayerMatch)woPlayersMatches[0]).isReplacementBot)
            {
                float earliestTimeOfDeath = ((PlayerMatch)woPlayersMatches[0]).PlayerStats.timeOfDeath;
                IPlayerMatch reff = woPlayersMatches[0];

                if (((PlayerMatch)reff).isReplacementBot)
                {
                    earliestTimeOfDeath = ((PlayerMatch)woPlayersMatches[1]).PlayerStats.timeOfDeath;
                    reff = woPlayersMatches[1];
                }

                for (int j = 0; j < woPlayersMatches.Count; j++)
                {
                    // A death time of 0 never replaces the reference, so such a player is picked
                    // only once they reach the front of the remaining list.
                    if (!((PlayerMatch)woPlayersMatches[0]).isReplacementBot && ((PlayerMatch)woPlayersMatches[j]).PlayerStats.timeOfDeath < earliestTimeOfDeath
                        && ((PlayerMatch)woPlayersMatches[j]).PlayerStats.timeOfDeath != 0)
                    {
                        reff = woPlayersMatches[j];
                        earliestTimeOfDeath = ((PlayerMatch)reff).PlayerStats.timeOfDeath;
                    }
                }

                ((PlayerMatch)reff).PlayerStats.finalScore = pointGranted;
                // Removing the ranked player moves the next one to the front, so each pass picks
                // the next earliest death and gives it one point more.
                woPlayersMatches.Remove(reff);
                pointGranted++;
            }
        }
    }

    /// <summary>
    /// Team death order: a team's time is its latest death, or 0 while any member is alive or has
    /// lives. Sorted with the teams still in (0) first, then the latest death first, the first
    /// entry gets 3, then 2, and so on.
    /// </summary>
    private void SetDeathOrderPointsTeam()
    {
        List<TeamSetupData> teamsData = levelManager.GetTeamsData();
        List<float> teamsFinalScore = new List<float>();

        //Add score of each team to list
        for (int i = 0; i < teamsData.Count; i++)
        {
            List<PlayerItem> playersScore = levelManager.GetPlayersFromTeam(teamsData[i]);
            // Starts from the first member's death time, so each team needs at least one player.
            float dateOfDeath = playersScore[0].Stats.timeOfDeath;
            for (int j = 0; j < playersScore.Count; j++)
            {
                if (playersScore[j].Player.IsAlive || playersScore[j].Stats.HasLives)
                {
                    dateOfDeath = 0;
                    break;
                }
                else if (playersScore[j].Stats.timeOfDeath > dateOfDeath)
                {
                    dateOfDeath = playersScore[j].Stats.timeOfDeath;
                }
            }
            teamsFinalScore.Add(dateOfDeath);
        }

        List<float> refList = new List<float>(teamsFinalScore);
        // Example: team times {8, 0, 12} sort to {0, 12, 8}, so the surviving team gets 3, the
        // team whose last death was at 12 gets 2, and the team whose last death was at 8 gets 1.
        refList.Sort((a, b) => a == 0 || b == 0 ? a.CompareTo(b) : b.CompareTo(a));
        int pointGranted = 3;
        for (int i = 0; i < refList.Count; i++)
        {
            // IndexOf returns the first match; a team scored is marked -1, so a team with the
            // same time is found next.
            int index = teamsFinalScore.IndexOf(refList[i]);
            teamsFinalScore[index] = -1;
            List<PlayerItem> players = levelManager.GetPlayersFromTeam(teamsData[index]);
            for (int j = 0; j < players.Count; j++)
            {
                // Every member of the team, bot or not, gets the team's points.
                players[j].Stats.finalScore = pointGranted;
            }
            pointGranted--;
        }
    }

    /// <summary>
    /// Drops the first replacement bot from a copy of players, then ranks the rest by their current
    /// finalScore, with the top rank worth 3 points.
    /// </summary>
    private void SetPodiumPoints()
    {
        List<PlayerMatch> playerMatches = new List<PlayerMatch>(players);

        //Remove Bot
        for (int i = 0; i < playerMatches.Count; i++)
        {
            if (playerMatches[i].isReplacementBot)
            {
                playerMatches.RemoveAt(i);
                break;
            }
        }


        SetPodiumPointsBis(playerMatches, 3);

    }

    /// <summary>
    /// Hands out podium points recursively: all players tied at the top get score, then the rest
    /// recurse with a lower score. Outside team play each tied player lowers the next score by one;
    /// in team play a tie lowers it by one in total. Example: finalScores 50, 50, 30 give 3, 3, 1
    /// solo, and 3, 3, 2 in team play.
    /// </summary>
    private void SetPodiumPointsBis(List<PlayerMatch> players, int score)
    {
        List<PlayerMatch> result = new List<PlayerMatch>();
        // The top value is read before the loop overwrites any finalScore, so every comparison
        // below still uses the old scores.
        int maxScore = GetMaxFinalScoreInListOfPlayer(players);

        int numberOfPointsGranted = 0;
        bool multiTeamDisplay = gameType.gameModeData.CompareMultiplayerType(MultiplayerType.TEAM_VS);

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].PlayerStats.finalScore == maxScore)
            {
                players[i].PlayerStats.finalScore = score;                          // On donne le point

                if ((multiTeamDisplay && numberOfPointsGranted == 0) || !multiTeamDisplay)      // Si on est pas multiTeamDisplay on donne un point a tous les PlayerMatch
                {
                    numberOfPointsGranted++;
                }
                

            }
            else
            {
                result.Add(players[i]);
            }
        }
        score -= numberOfPointsGranted;

        if (result.Count != 0)
        {
            SetPodiumPointsBis(result, score);
        }
    }

    /// <summary>
    /// Needs a non-empty list; returns the score of the first leader, which all leaders share.
    /// </summary>
    private int GetMaxFinalScoreInListOfPlayer(List<PlayerMatch> players)
    {
        List<PlayerMatch> leadingPlayers = GetLeadingPlayersFromList(players);

        return leadingPlayers[0].PlayerStats.finalScore;
    }

    /// <summary>
    /// Keeps only those leaders by finalScore who are alive or still have lives;
    /// GetLeadingPlayersWithLives below applies the same filter.
    /// </summary>
    public static List<PlayerMatch> GetLeadingTeamPlayersWithLives(List<PlayerMatch> players)
    {
        List<PlayerMatch> leadingPlayers = GetLeadingPlayersFromList(players);
        List<PlayerMatch> leadingPlayersWithLives = new List<PlayerMatch>();

        for (int i = 0; i < leadingPlayers.Count; i++)
        {
            if (leadingPlayers[i].IsAlive || leadingPlayers[i].PlayerStats.HasLives)
            {
                leadingPlayersWithLives.Add(leadingPlayers[i]);
            }
        }

        return leadingPlayersWithLives;
    }

    public static List<PlayerMatch> GetLeadingPlayersWithLives(List<PlayerMatch> players)
    {
        List<PlayerMatch> leadingPlayers = GetLeadingPlayersFromList(players);
        List<PlayerMatch> leadingPlayersWithLives = new List<PlayerMatch>();

        for (int i = 0; i < leadingPlayers.Count; i++)
        {
            if (leadingPlayers[i].IsAlive || leadingPlayers[i].PlayerStats.HasLives)
            {
                leadingPlayersWithLives.Add(leadingPlayers[i]);
            }
        }

        return leadingPlayersWithLives;
    }

    /// <summary>
    /// Starts with the first player as leader. A higher score replaces the list and an equal one is
    /// added, with index 0 skipped so the first player is not listed twice. Example: finalScores 4,
    /// 7, 7 give the second and third players.
    /// </summary>
    public static List<PlayerMatch> GetLeadingPlayersFromList(List<PlayerMatch> players)
    {
        List<PlayerMatch> leadingPlayers = new List<PlayerMatch>() { players[0] };

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].PlayerStats.finalScore > leadingPlayers[0].PlayerStats.finalScore)
            {
                leadingPlayers.Clear();
                leadingPlayers.Add(players[i]);
            }
            else if (players[i].PlayerStats.finalScore == leadingPlayers[0].PlayerStats.finalScore && i != 0)
            {
                leadingPlayers.Add(players[i]);
            }
        }

        return leadingPlayers;
    }

    /// <summary>
    /// Mise a jour des scores
    /// </summary>
    /// <returns></returns>
    public Dictionary<byte, int> ComputeEndOfRound()
    {
        Dictionary<byte, int> finalScore = GetFinalScore();
        // The round scores go out per team when the team score panel shows; each player adds their
        // own round points (in team play, their team's).
        Dictionary<byte, int> playerScore = levelManager.PlayersMatch.Where(p => !p.isReplacementBot).ToDictionary(p => p.PlayerId, p => p.PlayerStats.finalScore);

        // Every human must already have a scores entry from Initialization, or the lookups below
        // throw.
        foreach (byte id in playerScore.Keys)
        {
            // In tie-break, a player at or above the mode's max is reset to max plus this round's
            // points, so each tie-break round replaces the previous one's gain; below max the
            // points simply add. Example: max 10, total 10 and round 3 give 13.
            if (isTieBreaker)
            {
                // On ne prend plus en compte le maxScore dans le cas des GameMode tiebreaker
                if(scores[id] >= gameType.gameModeData.maxScore)
                {
                    scores[id] = gameType.gameModeData.maxScore + playerScore[id];   // scoreID = la somme du maxScore + points gagné en fin de tiebreaker mode
                }
                else
                {
                    scores[id] += playerScore[id];
                }
                
            }
            else
            {
                // Outside tie-break, totals are capped at the max. Example: max 10, total 8 and
                // round 3 give 10, not 11.
                scores[id] += playerScore[id];
                if(scores[id] >= gameType.gameModeData.maxScore)
                {
                    scores[id] = gameType.gameModeData.maxScore;
                }
            }
        }

        // Returns the per-player or per-team values from GetFinalScore, taken before the totals
        // changed.
        return finalScore;
    }

    /// <summary>
    /// Classement
    /// </summary>
    /// <returns></returns>
    public byte[] GetFinalOrder()
    {
        // Player Ids ordered by total, highest first.
        return scores.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value).Keys.ToArray();
    }
    #endregion


    /// <summary>
    /// Checks whether a player reached the maximum score and notifies each player who did
    /// </summary>
    public bool CheckIfGameIsOver()
    {
        foreach (KeyValuePair<byte, int> entry in scores)
        {
            // maxScoreReached is set here but never cleared, so once true the method keeps
            // returning true until Reset, or a first-round Initialization, clears it.
            if (entry.Value >= gameType.gameModeData.maxScore)
            {
                maxScoreReached = true;

                List<PlayerItem> playerItems = levelManager.PlayersItem;

                for(int i = 0; i < playerItems.Count; i++)
                {
                    if(entry.Key == playerItems[i].Id)
                    {
                        // Each player item whose Id matches a player at or above the max gets a
                        // WinnerDismissed event.
                        DralaLioEvent.Trigger(DralaLioEventTypes.WinnerDismissed, playerItems[i]);
                    }
                }
            }
        }

        return maxScoreReached;
    }

    /// <summary>
    /// Collects player items whose total equals the original mode's max exactly, and sets
    /// maxScoreReached; totals above that max are not included.
    /// </summary>
    public List<PlayerItem> GetTieBreakerPlayers()
    {
        List<PlayerItem> freezedPlayers = new List<PlayerItem>();

        foreach (KeyValuePair<byte, int> entry in scores)
        {
            if (entry.Value == gameType.originalGameModeData.maxScore)
            {
                maxScoreReached = true;

                List<PlayerItem> playerItems = levelManager.PlayersItem;

                for (int i = 0; i < playerItems.Count; i++)
                {
                    if (entry.Key == playerItems[i].Id)
                    {
                        freezedPlayers.Add(playerItems[i]);
                    }
                }
                
            }
        }

        return freezedPlayers;
    }
    /// <summary>
    /// True until EndOfRound counts a round in the pool preset, and true again after Reset.
    /// </summary>
    public bool IsFirstRound
    {
        get { return roundsCount == 0; }
    }

    /// <summary>
    /// Only the pool preset advances here: it enters the result screen, tells clients the score is
    /// calculated, and moves the room to the scoreboard reveal on the first round or to the score
    /// view afterwards. roundsCount rises only after that choice, so the first round still sees
    /// IsFirstRound as true.
    /// </summary>
    public void EndOfRound()
    {
        if(gameType.modeData.type == GamePreset.POOL)
        {
            DralaLioEvent.Trigger(DralaLioEventTypes.ResultScreenEnter);
            levelManager.Sender.DralaLioEvent_ScoreCalculated();

            if (IsFirstRound)
            {
                levelManager.RoomState = new RoomState_RevealScoreBoard(levelManager);
            }
            else
            {
                levelManager.RoomState = new RoomState_ShowScore(levelManager);
            }

            roundsCount++;
        }
    }

    /// <summary>
    /// Subscribing in OnEnable and unsubscribing in OnDisable leaves at most one handler registered
    /// per enabled instance.
    /// </summary>
    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// Loading any of the three menu scenes clears the totals and destroys whichever client or
    /// server singleton objects exist.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if(scene.name.Equals("GameModeSelection") || scene.name.Equals("DemoHeroFest") || scene.name.Equals("MainMenu"))
        {

            Reset();

            if (SingletonMB<ClientGS>.Instance != null)
            {
                Destroy(SingletonMB<ClientGS>.Instance.gameObject);
            }

            if (SingletonMB<ServerGS>.Instance != null)
            {
                Destroy(SingletonMB<ServerGS>.Instance.gameObject);
            }
        }
    }
}
