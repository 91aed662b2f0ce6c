using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Deathmatch: every player for themselves, with no kick (PlayerItem never permits it in this
/// mode): players walk and roll. Spike balls come out of four spawn tubes, spiked while they fly:
/// one kills any player it touches, credited to the player who last rolled into it; it retracts
/// once it rolls slowly, and breaks the destructible block in the middle at once. A player who
/// drops in a corner pocket dies too. A dead player loses one of 2 lives and comes back through a
/// tube, which first pushes out whatever stands at its mouth. A match ends when one player has
/// lives left; round points go by the order of the deaths (the survivor 3).
/// </summary>
public class Deathmatch : ModeSetup
{
    private const float SizeX = 16f;
    private const float SizeZ = 12f;

    public override MultiplayerGameMode GameMode => MultiplayerGameMode.Deathmatch;

    public override void FillData(GameType game, MultiplayerModeData mode)
    {
        mode.multiplayerType = MultiplayerType.freeForAll;
        mode.pointSystem = PointSystem.onKill;
        mode.scoringSystem = ScoringSystem.DEATHORDER;
        mode.endCondition = EndCondition.onePlayerLeft;
        mode.maxScore = 5;
        mode.playerCanRespawn = true;
        mode.playerHasLives = true;
        mode.playerMaxLives = 2;
        mode.respawnDelay = 1f;
        mode.sameModeForTieBreaker = true;
        game.gameGeneralData.respawnWithTube = true;
        foreach (PoolPresetData preset in UsePoolPresets(game, mode, 2, 3, 4))
        {
            preset.minDelayBetweenSpawn = 1f;
            preset.delayBetweenSpawn = 2f;
            preset.maxDelayBetweenSpawn = 3f;
        }
        AddBallPool<BallPool>(game, "SpikeBall", PreSpawnBallType.SpikeBall, preset: BallModifierType.SpikeBall,
            build: ball => ExplodeKit.Spikes(ball, false), speedStateOnSpawn: SpeedState.Regular);
    }

    public override LevelData LevelData()
    {
        LevelData data = base.LevelData();
        data.shouldUseTube = true;
        data.minSpikeBallOnField = 1;
        data.maxSpikeBallOnField = 4;
        return data;
    }

    /// <summary>
    /// Bots have no brain for Deathmatch: the scripted players roll about the floor.
    /// </summary>
    public override string DefaultInput => @"# deathmatch: charge a roll and dash, four ways, every 8 s
loop 400
0-30      1,0.3 roll     # charge, aiming east
31-45     1,0.3          # let go: dash
100-130   -0.3,1 roll
131-145   -0.3,1
200-230   -1,-0.3 roll
231-245   -1,-0.3
300-330   0.3,-1 roll
331-345   0.3,-1
";

    public override void BuildLevel(int bodies)
    {
        // A pocket in each corner: a ball that drops in is gone, a player who drops in is dead.
        List<Hole> holes = SceneKit.CornerHoles(SizeX, SizeZ, 1.2f, false);
        SceneKit.Floor(SizeX, SizeZ, holes.ToArray());
        SceneKit.Walls(SizeX, SizeZ);
        // Two contacts break the block (one hit a contact); a spike ball breaks it at once.
        ExplodeKit.Block(new Vector3(0f, 1f, 0f), new Vector3(1.5f, 2f, 1.5f), 2);

        SceneKit.PlayerSpawns(5f, 3f);

        // A tube in the middle of each wall, launching across the floor past the spawn points.
        ExplodeKit.Tube(0, new Vector3(-5f, 0.5f, SizeZ / 2f - 1f), Vector3.back);
        ExplodeKit.Tube(1, new Vector3(5f, 0.5f, -SizeZ / 2f + 1f), Vector3.forward);
        ExplodeKit.Tube(2, new Vector3(-SizeX / 2f + 1f, 0.5f, 1.5f), Vector3.right);
        ExplodeKit.Tube(3, new Vector3(SizeX / 2f - 1f, 0.5f, -1.5f), Vector3.left);
    }
}
