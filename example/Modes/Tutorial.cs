using System.Collections.Generic;
using DralaLio.SpecialRules;
using UnityEngine;

/// <summary>
/// The tutorial (TutorialManager, TutorialSpecialRules): each slot has a lane, from the south, with
/// its start at the west end, a ball placed ahead and a hole beyond (TutorialPreSpawnedBall hides
/// the balls of empty slots). Each player's first roll is validated (PlayerQueue tells the tutorial
/// in TRAINING), and so is their first kick that sends a ball or a player into a hole
/// (HolesManager in TUTORIAL_GOLF), each with a point; when every human has kicked, the others are
/// validated too, without a point, and the fight starts; 4.2 s later the living are left with no
/// life to spare and the fallen get one back, and the tutorial ends when one player is left. The
/// game ends with it (max score 1); players tied there play it again as a tie-breaker.
/// TUTORIAL is Discoball's game mode, and this is another level of it (Discoball.cs is the
/// other): the bots play the kick step with the pool brain, aiming at the holes (goals here, as
/// Discoball's pockets are), wander once their kick is validated, and fight with the free-for-all
/// brain. Its default input script plays it from the first slot.
/// </summary>
public class Tutorial : ModeSetup
{
    private const float SizeX = 16f;
    private const float SizeZ = 12f;
    private const float HoleHalfSize = 1.2f;

    /// <summary>
    /// The four slots' lanes, slot 0 first, from south to north: each player starts at the west end
    /// facing east, their ball 1.5 m ahead and a hole 4.5 m ahead, so one script plays every lane.
    /// </summary>
    public static readonly float[] Lanes = { -4.5f, -1.5f, 1.5f, 4.5f };
    public const float StartX = -6f;
    public const float BallX = -4.5f;
    public const float HoleX = -1.5f;

    public override MultiplayerGameMode GameMode => MultiplayerGameMode.TUTORIAL;

    public override string DefaultInput => @"# The tutorial, played from the first slot (south lane), ticks from the start of Running.
# Step 1: roll (a short one, against the west wall), then stand up.
10-12    -1,0 roll
22       roll
# Step 2: walk up to the ball and kick it east into the lane's hole.
30-43    1,0
60-64    1,0 kick
# The fight starts when every human has kicked; 4.2 s later no one has a life to spare.
# (The kicks below go where each bot starts; the bots move on their own, so they land by chance.)
# Go along the west wall behind the next lane's player...
80-96    -1,0
110-138  0,1
# ...kick them into their ball (the ball drops in their hole), then kick them in too.
282-285  1,0
286-290  1,0 kick
320-323  1,0
324-328  1,0 kick
# The third lane.
340-346  -1,0
355-383  0,1
395-398  1,0
399-403  1,0 kick
430-433  1,0
434-438  1,0 kick
# The fourth lane.
450-456  -1,0
465-493  0,1
505-508  1,0
509-513  1,0 kick
540-543  1,0
544-548  1,0 kick
";

    public override void FillData(GameType game, MultiplayerModeData mode)
    {
        mode.multiplayerType = MultiplayerType.freeForAll;
        mode.pointSystem = PointSystem.GoalOnly;
        mode.scoringSystem = ScoringSystem.counted;
        mode.endCondition = EndCondition.onePlayerLeft;
        mode.maxScore = 1;
        mode.playerCanRespawn = true;
        mode.playerHasLives = true;
        // Enough lives for the kick step (the bots' pool brain drops in the holes too): a player out
        // of lives before the fight gets one back there but is not brought back to use it.
        mode.playerMaxLives = 9;
        mode.usePoolPresets = false;
        mode.sameModeForTieBreaker = true;
        mode.specialRules.Add(ScriptableObject.CreateInstance<TutorialSpecialRules>());
        AddBallPool(game, "Ball", PreSpawnBallType.None);
    }

    public override void BuildLevel(int bodies)
    {
        List<Hole> holes = new List<Hole>();
        foreach (float z in Lanes)
        {
            // Goals, as a Discoball level's pockets are: the bots' pool brain aims at them.
            Hole hole = SceneKit.Hole((byte)holes.Count, HoleX, z, HoleHalfSize);
            hole.isGoal = true;
            holes.Add(hole);
        }
        SceneKit.Floor(SizeX, SizeZ, holes.ToArray());
        SceneKit.Walls(SizeX, SizeZ);

        TutorialPreSpawnedBall slots = SceneKit.Make("TutorialBalls", Vector3.zero).AddComponent<TutorialPreSpawnedBall>();
        foreach (float z in Lanes)
        {
            SceneKit.PlayerSpawn(new Vector3(StartX, 0.5f, z), Character.FacingDirections.East);
            slots.balls.Add(SceneKit.PreSpawnedBall(new Vector3(BallX, 0.5f, z), PreSpawnBallType.None));
        }
        // Places to respawn, east of the holes.
        SceneKit.PlayerSpawn(new Vector3(4f, 0.5f, -3f), Character.FacingDirections.West);
        SceneKit.PlayerSpawn(new Vector3(4f, 0.5f, 3f), Character.FacingDirections.West);
        SceneKit.Make("TutorialManager", Vector3.zero).AddComponent<TutorialManager>();
    }
}
