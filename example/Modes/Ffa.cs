using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Free-for-all: every player for themselves on a walled floor with holes. A player who drops in
/// a hole loses a life and the last one to hit them scores a kill; a match ends when one player
/// is left, and its round points are the kills (counted).
/// </summary>
public class Ffa : ModeSetup
{
    private const float SizeX = 20f;
    private const float SizeZ = 14f;

    public override MultiplayerGameMode GameMode => MultiplayerGameMode.Ffa;

    public override void FillData(GameType game, MultiplayerModeData mode)
    {
        mode.multiplayerType = MultiplayerType.freeForAll;
        mode.pointSystem = PointSystem.onKill;
        mode.scoringSystem = ScoringSystem.counted;
        mode.endCondition = EndCondition.onePlayerLeft;
        mode.maxScore = 5;
        mode.playerCanRespawn = true;
        mode.playerHasLives = true;
        mode.playerMaxLives = 2;
        mode.sameModeForTieBreaker = true;
        // Balls also spawn on the player spawn points: fewer balls than those points keeps one
        // free for a respawn.
        UsePoolPresets(game, mode, 1, 2, 3);
        AddBallPool(game, "Ball", PreSpawnBallType.None);
        // The highlights of kills into holes.
        ActionEvents.AddAll(mode);
    }

    public override void BuildLevel(int bodies)
    {
        // Pockets in the corners and halfway along the long sides.
        List<Hole> holes = SceneKit.CornerHoles(SizeX, SizeZ, 1.2f, true);
        SceneKit.Floor(SizeX, SizeZ, holes.ToArray());
        SceneKit.Walls(SizeX, SizeZ);

        SceneKit.PlayerSpawns(5f, 2.5f);

        SceneKit.BallSpawn(new Vector3(0f, 0.5f, 0f));
        SceneKit.BallSpawn(new Vector3(-2.5f, 0.5f, 0f));
        SceneKit.BallSpawn(new Vector3(2.5f, 0.5f, 0f));
    }
}
