using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MoreMountains.Tools;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 17: the room flow after a match, through the start program's MatchHost: round scores,
/// the next match (a vote in a random session), the tie-breaker, game over, multi-round
/// free-for-all and the golden goal. The modes are the free-for-all with one setting changed, so
/// the checks hold whatever other modes the game has.
/// </summary>
public class SessionTests
{
    /// <summary>
    /// The free-for-all scored by one scoring system.
    /// </summary>
    public class ScoredFfa : Ffa
    {
        private readonly ScoringSystem scoring;

        public ScoredFfa() : this(ScoringSystem.DEATHORDER) { }

        public ScoredFfa(ScoringSystem scoring)
        {
            this.scoring = scoring;
        }

        public override void FillData(GameType game, MultiplayerModeData mode)
        {
            base.FillData(game, mode);
            mode.scoringSystem = scoring;
        }
    }

    // Two more modes for the vote, each its own scene.
    public class ScoredFfaB : ScoredFfa { }
    public class ScoredFfaC : ScoredFfa { }
    // A mode whose default input script leaves the scripted players idle.
    public class IdleFfa : ScoredFfa
    {
        public override string DefaultInput => "";
    }

    /// <summary>
    /// Two teams of two, one side each, scored by team death order on a team score panel, with
    /// golden goal on: a match ends when one team is left.
    /// </summary>
    public class TeamFfa : Ffa
    {
        public override void FillData(GameType game, MultiplayerModeData mode)
        {
            base.FillData(game, mode);
            mode.multiplayerType = MultiplayerType.teamWork;
            mode.scoringSystem = ScoringSystem.DEATHORDER;
            mode.displayTeamScorePanel = true;
            mode.useGoldenGoal = true;
            TeamSetupData red = ScriptableObject.CreateInstance<TeamSetupData>();
            red.teamId = 1;
            TeamSetupData blue = ScriptableObject.CreateInstance<TeamSetupData>();
            blue.teamId = 2;
            game.gameGeneralData.teamSetupDatas = new[] { red, blue };
        }

        public override LevelData LevelData()
        {
            LevelData data = base.LevelData();
            data.hasSideForTeams = true;
            return data;
        }

        public override void BuildLevel(int bodies)
        {
            base.BuildLevel(bodies);
            // Red starts on the left (x < 0), Blue on the right.
            foreach (PlayerSpawnPoint point in UnityEngine.Object.FindObjectsOfType<PlayerSpawnPoint>())
                point.teamAssigned = point.transform.position.x < 0f ? Team.Red : Team.Blue;
        }
    }

    /// <summary>
    /// The teams score goals and kills; the match ends on time out (a clock raises TimeOut every
    /// 5 s of play), with golden goal on a tie.
    /// </summary>
    public class GoldenGoalFfa : TeamFfa
    {
        public override void FillData(GameType game, MultiplayerModeData mode)
        {
            base.FillData(game, mode);
            mode.pointSystem = PointSystem.onKillAndGoal;
            mode.timeOutTriggerEndOfGame = true;
        }

        public override void BuildLevel(int bodies)
        {
            base.BuildLevel(bodies);
            new GameObject("Clock").AddComponent<TimeOutClock>();
        }
    }

    /// <summary>
    /// Raises TimeOut every 5 s while the room runs, and notes what follows.
    /// </summary>
    public class TimeOutClock : MonoBehaviour, MMEventListener<DralaLioEvent>
    {
        public static List<string> Log = new List<string>();
        private float running;

        private void OnEnable() => this.MMEventStartListening<DralaLioEvent>();

        private void OnDisable() => this.MMEventStopListening<DralaLioEvent>();

        private void Update()
        {
            LevelManagerServer level = LevelManagerServer.Instance;
            if (level == null || level.State.Value != GameState.Running)
                return;
            running += Time.deltaTime;
            if (running < 5f)
                return;
            running = 0f;
            DralaLioEvent.Trigger(DralaLioEventTypes.TimeOut);
            Log.Add("TimeOut: " + level.State.Value);
        }

        public void OnMMEvent(DralaLioEvent e)
        {
            if (e.EventType == DralaLioEventTypes.StartGoldenGoal || e.EventType == DralaLioEventTypes.GoldenGoal)
                Log.Add(e.EventType.ToString());
        }
    }

    /// <summary>
    /// The free-for-all in rounds: the last player standing wins a round, the first to win two
    /// wins the match; the round wins are the points.
    /// </summary>
    public class RoundsFfa : Ffa
    {
        public override void FillData(GameType game, MultiplayerModeData mode)
        {
            base.FillData(game, mode);
            mode.hasMultipleRounds = true;
            mode.endCondition = EndCondition.achieveRoundGoal;
            mode.roundMaxScore = 2;
            mode.pointSystem = PointSystem.onGoal;
        }
    }

    private static List<string> After(MatchResult result, string line) => result.Lines.SkipWhile(l => l != line).ToList();

    /// <summary>
    /// A random session of death order modes, two players, max score 4: the first match (3 and 2)
    /// leads to a vote among the three modes and the voted one is played next; the second brings
    /// both to 4, a tie-breaker; then game over with the tie-breaker's winner first.
    /// </summary>
    [Fact]
    public void RandomSessionVotesThenTieBreaksThenEnds()
    {
        List<ModeSetup> modes = new List<ModeSetup> { new ScoredFfa(), new ScoredFfaB(), new ScoredFfaC() };
        // Seed 2: nobody falls into a hole between a match's end and its scores (players still
        // walk then), so the lives left there show who was left.
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "ScoredFfa", Modes = modes, Random = true, Players = 1, Bots = 1, Seed = 2, MaxScore = 4, MaxFrames = 20000 }, line => { });

        Assert.True(result.GameOver);
        List<string> after = result.States.SkipWhile(s => s != "ShowScore").ToList();
        Assert.Equal(new[] { "ShowScore", "NextRound", "RandomMatch", "ModeVote", "Initialisation" }, after.Take(5));
        after = after.Skip(1).SkipWhile(s => s != "ShowScore").ToList();
        Assert.Equal(new[] { "ShowScore", "NextRound", "TieBreaker", "Initialisation" }, after.Take(4));
        Assert.Equal(new[] { "ShowScore", "NextRound", "GameOver" }, after.Skip(1).SkipWhile(s => s != "ShowScore"));

        // The vote shows the three modes; the one drawn is set and its scene loaded next.
        string shown = result.Lines.Single(l => l.StartsWith("[Sender] ShowVoteEvent("));
        Assert.Equal(new[] { 0, 1, 2 }, Regex.Matches(shown, @"\d+").Select(m => int.Parse(m.Value)).OrderBy(i => i));
        Assert.Contains(result.Lines, l => l.StartsWith("[Sender] UpdateVote("));
        Match next = Regex.Match(result.Lines.Single(l => l.StartsWith("[Sender] NextModeVote(")), @"NextModeVote\((\d+), (\w+), \[0,1\], (\d+)\)");
        Assert.True(next.Success);
        Assert.NotEqual("255", next.Groups[3].Value);
        string voted = modes[int.Parse(next.Groups[1].Value)].GetType().Name;
        Assert.Equal(voted, next.Groups[2].Value);
        Assert.Equal("[Scene] " + voted, After(result, "[Room] ModeVote").First(l => l.StartsWith("[Scene] ")));
        Assert.Equal(new[] { "ScoredFfa", voted, voted }, result.Rounds.Select(r => r.Mode));

        // Death order with two players: the last standing 3, the other 2. Scores add up, capped at
        // 4 (a tie at the max), then the tie-breaker adds its points above the max.
        foreach (MatchResult.Round round in result.Rounds)
        {
            byte survivor = round.Lives.Single(l => l.Value > 0).Key;
            Assert.Equal(3, round.Points[survivor]);
            Assert.Equal(2, round.Points[(byte)(1 - survivor)]);
        }
        Assert.Contains("[Sender] UpdateTieBreaker(true, [0,1])", result.Lines);
        byte winner = result.Rounds[2].Lives.Single(l => l.Value > 0).Key;
        Assert.Equal(7, result.Scores[winner]);
        Assert.Equal(6, result.Scores[(byte)(1 - winner)]);
        Assert.Equal(new[] { winner, (byte)(1 - winner) }, result.FinalOrder);
    }

    /// <summary>
    /// Issue 40: without an input script in the options, each mode played takes its own default
    /// one. The first mode's leaves the scripted player idle; the voted mode's own (the walk, roll
    /// and kick loop) has him roll.
    /// </summary>
    [Fact]
    public void EachModeOfARandomSessionPlaysItsOwnDefaultScript()
    {
        List<ModeSetup> modes = new List<ModeSetup> { new IdleFfa(), new ScoredFfaB(), new ScoredFfaC() };
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "IdleFfa", Modes = modes, Random = true, Players = 1, Bots = 1, Seed = 5, MaxScore = 10, MaxFrames = 6000 }, line => { });

        Assert.NotEqual("[Scene] IdleFfa", After(result, "[Room] ModeVote").First(l => l.StartsWith("[Scene] ")));
        Assert.True(result.Activity[0].Rolls > 0);
    }

    /// <summary>
    /// The vote's buttons: Roll, Kick and Third put a player's ballot on the first, second and
    /// third mode shown (the start program's scripted player i takes option (seed + i) mod 3); the
    /// mode played next is the one holding the ballot drawn.
    /// </summary>
    [Fact]
    public void EachVoteButtonPicksItsOptionAndTheDrawnBallotWins()
    {
        List<ModeSetup> modes = new List<ModeSetup> { new ScoredFfa(), new ScoredFfaB(), new ScoredFfaC() };
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "ScoredFfaB", Modes = modes, Random = true, Players = 3, Bots = 1, Seed = 1, MaxScore = 10, MaxFrames = 5000 }, line => { });

        List<int> shown = Regex.Matches(result.Lines.Single(l => l.StartsWith("[Sender] ShowVoteEvent(")), @"\d+").Select(m => int.Parse(m.Value)).ToList();
        string last = result.Lines.Last(l => l.StartsWith("[Sender] UpdateVote("));
        // {mode:[players], ...} in the order shown.
        List<(int Mode, List<int> Players)> ballots = Regex.Matches(last, @"(\d+):\[([\d,]*)\]")
            .Select(m => (int.Parse(m.Groups[1].Value), m.Groups[2].Value.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList())).ToList();
        Assert.Equal(shown, ballots.Select(b => b.Mode));
        for (int player = 0; player < 3; player++)
            Assert.Contains(player, ballots[(1 + player) % 3].Players);

        Match next = Regex.Match(result.Lines.Single(l => l.StartsWith("[Sender] NextModeVote(")), @"NextModeVote\((\d+), (\w+), \[0,1,2,3\], (\d+)\)");
        Assert.Contains(int.Parse(next.Groups[3].Value), ballots.Single(b => b.Mode == int.Parse(next.Groups[1].Value)).Players);
        Assert.Equal("[Scene] " + next.Groups[2].Value, After(result, "[Room] ModeVote").First(l => l.StartsWith("[Scene] ")));
    }

    /// <summary>
    /// Each scoring system's points for one four-player match, from its kills and who was left.
    /// (Counted, where the points are the kills, is the free-for-all's: MatchTests; SURVIVOR takes
    /// WIN's branch and is Sumo's: SumoTests.)
    /// </summary>
    [Theory]
    [InlineData(ScoringSystem.DEATHORDER)]
    [InlineData(ScoringSystem.PODIUM)]
    [InlineData(ScoringSystem.WIN)]
    public void EachScoringSystemGivesItsRoundPoints(ScoringSystem scoring)
    {
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "ScoredFfa", Modes = new List<ModeSetup> { new ScoredFfa(scoring) }, Seed = 4, MaxScore = 10, MaxFrames = 3000 }, line => { });

        MatchResult.Round round = result.Rounds[0];
        Dictionary<byte, int> kills = round.Kills;
        Dictionary<byte, int> points = round.Points;
        byte survivor = round.Lives.Single(l => l.Value > 0).Key;
        switch (scoring)
        {
            case ScoringSystem.DEATHORDER:
                Assert.Equal(new[] { 0, 1, 2, 3 }, points.Values.OrderBy(p => p));
                Assert.Equal(3, points[survivor]);
                break;
            case ScoringSystem.PODIUM:
                // Ranked by kills: the most 3, each lower group 3 less the number of players above it.
                foreach (byte a in kills.Keys)
                {
                    Assert.Equal(3 - kills.Values.Count(k => k > kills[a]), points[a]);
                }
                break;
            default:
                Assert.Equal(1, points[survivor]);
                Assert.All(points.Where(p => p.Key != survivor), p => Assert.Equal(0, p.Value));
                break;
        }
        Assert.Contains("[Sender] UpdateScore(" + "{" + string.Join(", ", points.Select(p => p.Key + ":" + p.Value)) + "}, RoundScore)", result.Lines);
    }

    /// <summary>
    /// Teams on a team score panel: the round scores go out per team (team death order: the team
    /// left 3, the other 2) while each player keeps the cumulative score of their team's points;
    /// with golden goal on and no team goal scores, a team left ends the match without one. The
    /// teams are drawn for each match, so the game can end with some players tied at the max: the
    /// tie-breaker plays them, and the others, with no body and no team, score nothing.
    /// </summary>
    [Fact]
    public void TeamPanelScoresPerTeamAndKeepsPlayerScores()
    {
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "TeamFfa", Modes = new List<ModeSetup> { new TeamFfa() }, Seed = 1, MaxScore = 5, MaxFrames = 30000 }, line => { });

        Assert.True(result.GameOver);
        Assert.DoesNotContain(result.Lines, l => l.StartsWith("Exception: ") && !l.Contains("OnDisable"));
        Dictionary<int, int> Parse(string dictionary) => Regex.Matches(dictionary, @"(\d+):(\d+)").ToDictionary(m => int.Parse(m.Groups[1].Value), m => int.Parse(m.Groups[2].Value));
        List<string> teams = result.Lines.Where(l => l.StartsWith("[Sender] TeamSetupData(")).ToList();
        List<string> roundScores = result.Lines.Where(l => l.EndsWith(", RoundScore)")).ToList();
        List<string> classements = result.Lines.Where(l => l.EndsWith(", INITIALCLASSEMENT)")).ToList();
        Assert.Equal(result.Rounds.Count, roundScores.Count);
        for (int i = 0; i < result.Rounds.Count; i++)
        {
            Dictionary<int, int> team = Parse(teams[i]);
            Dictionary<int, int> perTeam = Parse(roundScores[i]);
            Assert.Equal(new[] { 1, 2 }, perTeam.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 2, 3 }, perTeam.Values.OrderBy(v => v));
            foreach (KeyValuePair<byte, int> points in result.Rounds[i].Points)
                Assert.Equal(team.ContainsKey(points.Key) ? perTeam[team[points.Key]] : 0, points.Value);
        }
        // The next match opens on each player's cumulative score.
        Assert.Equal(result.Rounds[0].Points.ToDictionary(p => (int)p.Key, p => p.Value), Parse(classements[1]));
        Assert.Equal(new byte[] { 0, 1, 2, 3 }, result.Scores.Keys.OrderBy(k => k));
        // Seed 1: after two matches three players are at the max (5), and the tie-breaker is
        // theirs: two teams of them.
        Assert.Equal(new Dictionary<int, int> { { 0, 4 }, { 1, 5 }, { 2, 5 }, { 3, 5 } }, Parse(classements[2]));
        Assert.Contains("[Sender] UpdateTieBreaker(true, [1,2,3])", result.Lines);
        Assert.Equal(new[] { 1, 2, 3 }, Parse(teams[2]).Keys.OrderBy(k => k));
        Assert.Equal(new[] { 1, 2 }, Parse(teams[2]).Values.Distinct().OrderBy(t => t));
    }

    /// <summary>
    /// Golden goal: a time out on a tie (no goals) starts it instead of ending the match, the
    /// GoldenGoal event follows 0.5 s later and the next time out ends the match.
    /// </summary>
    [Fact]
    public void TimeOutOnATieStartsGoldenGoalThenTheNextEnds()
    {
        TimeOutClock.Log.Clear();
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "GoldenGoalFfa", Modes = new List<ModeSetup> { new GoldenGoalFfa() }, Seed = 1, MaxScore = 5, MaxFrames = 2500 }, line => { });

        // StartGoldenGoal is raised inside the first time out, which leaves the room running.
        Assert.Equal(new[] { "StartGoldenGoal", "TimeOut: Running", "GoldenGoal", "TimeOut: Finished" }, TimeOutClock.Log.Take(4));
        Assert.Equal(new[] { "Running", "Finished" }, result.States.SkipWhile(s => s != "Running").Take(2));
    }

    /// <summary>
    /// Multi-round free-for-all: each round's last player standing wins it, the room goes back to
    /// the countdown for the next round in the same scene, and the first to two round wins ends
    /// the match; the round wins are the points.
    /// </summary>
    [Fact]
    public void RoundsRunToTheRoundGoalThenTheMatchEnds()
    {
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "RoundsFfa", Modes = new List<ModeSetup> { new RoundsFfa() }, Players = 1, Bots = 2, Seed = 1, MaxScore = 2, MaxFrames = 10000 }, line => { });

        Assert.True(result.GameOver);
        Assert.Single(result.Rounds);
        List<string> match = result.Lines.SkipWhile(l => l != "[Room] Running").TakeWhile(l => l != "[Room] Finished").ToList();
        int resets = match.Count(l => l == "[Sender] DralaLioEvent_ResetRound()");
        Assert.True(resets >= 1);
        Assert.Equal(resets, match.Count(l => l == "[Room] Countdown"));
        Assert.DoesNotContain(match, l => l.StartsWith("[Scene] "));

        // One point a round won, and the rounds won are the match points.
        Dictionary<byte, int> points = result.Rounds[0].Points;
        Assert.Equal(resets + 1, points.Values.Sum());
        foreach (KeyValuePair<byte, int> player in points)
            Assert.Equal(player.Value, match.Count(l => l.StartsWith("[Sender] DralaLioEvent_DisplayAddScore(" + player.Key + ", 1)")));
        byte winner = points.Single(p => p.Value == 2).Key;
        Assert.Equal(winner, result.FinalOrder[0]);
        Assert.Equal(2, result.Scores[winner]);
    }
}
