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
/// brain. example/Scripts/Tutorial.txt plays it from the first slot.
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
