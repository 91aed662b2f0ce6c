using System.Collections.Generic;
using DralaLio.SpecialRules;
using UnityEngine;

/// <summary>
/// The tutorial (TutorialManager, TutorialSpecialRules): each slot has a lane, from the south, with
/// its start at the west end, a ball placed ahead and a hole beyond (TutorialPreSpawnedBall hides
/// the balls of empty slots). Each human's first roll is validated (PlayerQueue tells the tutorial
/// in TRAINING), and so is their first kick that sends a ball or a player into a hole
/// (HolesManager in TUTORIAL_GOLF); when every human has kicked, the others are validated too and
/// the fight starts; 4.2 s later the living are left with no life to spare and the fallen get one
/// back, and the tutorial ends when one player is left. Its points are the validations; the game
/// ends with it (max score 1). Bots have no brain here and stand. example/Scripts/Tutorial.txt
/// plays it from the first slot.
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
        mode.playerMaxLives = 3;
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
            holes.Add(SceneKit.Hole((byte)holes.Count, HoleX, z, HoleHalfSize));
        }
        SceneKit.Floor(SizeX, SizeZ, holes.ToArray());
        SceneKit.Walls(SizeX, SizeZ);

        TutorialPreSpawnedBall slots = SceneKit.Make("TutorialBalls", Vector3.zero).AddComponent<TutorialPreSpawnedBall>();
        foreach (float z in Lanes)
        {
            SceneKit.PlayerSpawn(new Vector3(StartX, 0.5f, z), Character.FacingDirections.East);
            PreSpawnedBall ball = SceneKit.Make("PreSpawnedBall", new Vector3(BallX, 0.5f, z)).AddComponent<PreSpawnedBall>();
            ball.type = PreSpawnBallType.None;
            slots.balls.Add(ball);
        }
        // Places to respawn, east of the holes.
        SceneKit.PlayerSpawn(new Vector3(4f, 0.5f, -3f), Character.FacingDirections.West);
        SceneKit.PlayerSpawn(new Vector3(4f, 0.5f, 3f), Character.FacingDirections.West);
        SceneKit.Make("TutorialManager", Vector3.zero).AddComponent<TutorialManager>();
    }
}
