using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Billiard battle: a pool table with six pockets and two bouncers. Balls come out of the two
/// tubes, each one owned by the player who owns the fewest (the rainbow pool). A ball pocketed
/// scores a goal for its owner, whoever shot it; a player who falls in a pocket dies (the last
/// one to hit him scores a kill) and comes back after the respawn delay. A match ends when a
/// player has pocketed roundMaxScore of his balls; its round points are goals and kills.
/// </summary>
public class BilliardBattle : ModeSetup
{
    public const float SizeX = 20f;
    public const float SizeZ = 12f;

    public override MultiplayerGameMode GameMode => MultiplayerGameMode.BilliardBattle;

    public override void FillData(GameType game, MultiplayerModeData mode)
    {
        mode.multiplayerType = MultiplayerType.freeForAll;
        mode.pointSystem = PointSystem.SCORE_POOL;
        mode.scoringSystem = ScoringSystem.counted;
        ActionEvents.AddAll(mode);
        mode.endCondition = EndCondition.achieveRoundGoal;
        mode.roundMaxScore = 3;
        mode.maxScore = 8;
        mode.playerCanRespawn = true;
        mode.playerHasLives = false;
        mode.sameModeForTieBreaker = true;
        // Presets by player count (2, 3, 4): about two balls each on the table.
        List<PoolPresetData> presets = UsePoolPresets(game, mode);
        for (int i = 0; i < presets.Count; i++)
        {
            int players = i + 2;
            presets[i].minBallCount = players;
            presets[i].targetedBallCount = 2 * players;
            presets[i].maxBallCount = 2 * players;
        }
        AddRainbowPool(game, "RainbowBall");
    }

    public override LevelData LevelData()
    {
        LevelData data = base.LevelData();
        data.shouldUseTube = true;
        return data;
    }

    public override void BuildLevel(int bodies)
    {
        // Pockets in the corners and halfway along the long sides.
        SceneKit.Floor(SizeX, SizeZ, SceneKit.CornerHoles(SizeX, SizeZ, 1f, true, PoolTable.Pocket).ToArray());
        SceneKit.Walls(SizeX, SizeZ);

        PoolTable.Bumper(0, new Vector3(-4f, 0.5f, 2.5f), 0.6f);
        PoolTable.Bumper(1, new Vector3(4f, 0.5f, -2.5f), 0.6f);

        // A tube in the middle of each short side, launching toward the other side.
        PoolTable.Tube(0, new Vector3(-SizeX / 2f + 1.5f, 0.5f, 0f), Vector3.right, new Vector3(-SizeX / 2f - 2f, 0.5f, 0f));
        PoolTable.Tube(1, new Vector3(SizeX / 2f - 1.5f, 0.5f, 0f), Vector3.left, new Vector3(SizeX / 2f + 2f, 0.5f, 0f));

        SceneKit.PlayerSpawns(5f, 3f);
        // Two more places to respawn: a player respawns only where no ball or player stands.
        SceneKit.PlayerSpawn(new Vector3(0f, 0.5f, -2f), Character.FacingDirections.North);
        SceneKit.PlayerSpawn(new Vector3(0f, 0.5f, 2f), Character.FacingDirections.South);
    }
}
