using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Discoball, the game's tutorial (MultiplayerGameMode.TUTORIAL is Discoball): a floor with four
/// lanes, each a player start, a ball placed ahead of it and a pocket ahead of that at the far
/// wall, two more pockets in the near corners and a bouncer in the middle. First the kick step:
/// a player whose kick sends a ball (or a player) into a pocket has his kick validated and scores
/// a point, and so does a player's first roll; a bot whose kick is validated wanders from then on.
/// Once every scripted player's kick is validated, the others are validated too and the fight
/// starts: the bots switch from the pool brain to the free-for-all brain, and 4.2 s later whoever
/// is alive is on his last life (the dead get one more). A match ends when one player is left;
/// its points are the validated kick and roll and the fight's kills.
/// </summary>
public class Discoball : ModeSetup
{
    public const float SizeX = 18f;
    public const float SizeZ = 14f;

    public override MultiplayerGameMode GameMode => MultiplayerGameMode.Discoball;

    public override void FillData(GameType game, MultiplayerModeData mode)
    {
        mode.multiplayerType = MultiplayerType.freeForAll;
        mode.pointSystem = PointSystem.SCORE_POOL;
        mode.scoringSystem = ScoringSystem.counted;
        ActionEvents.AddAll(mode);
        mode.endCondition = EndCondition.onePlayerLeft;
        mode.maxScore = 5;
        mode.playerCanRespawn = true;
        mode.playerHasLives = true;
        // Enough lives for the kick step; the fight leaves each player one at most.
        mode.playerMaxLives = 9;
        mode.sameModeForTieBreaker = true;
        UsePoolPresets(game, mode, 2, 3, 3);
        AddBallPool(game, "DiscoBall", PreSpawnBallType.None);
    }

    /// <summary>
    /// Each scripted player watches the bots for 4 s, kicks what is in front of him (first the
    /// ball placed there) toward the pockets ahead, then walks, rolls and kicks; the whole repeats
    /// every 12 s.
    /// </summary>
    public override string DefaultInput => @"# watch, kick ahead toward the pockets, then walk, roll and kick, every 12 s
loop 600
200-230    0,1 kick     # kick what is in front, toward the pockets ahead
260-300    1,0
300-340    0,-1
340-390    -1,0 roll    # charge a roll, aiming left
390-400    -1,0         # let go: dash
430-435    kick
460-500    0,1
500-550    1,0.5 roll
550-560    1,0.5
580-585    kick
";

    public override void BuildLevel(int bodies)
    {
        // The lanes: a player start, a ball placed ahead of it when the game starts, and a
        // pocket ahead of that at the far wall. Two more pockets in the near corners.
        float[] lanes = { -6f, -2f, 2f, 6f };
        List<Hole> pockets = new List<Hole>();
        foreach (float x in lanes)
            pockets.Add(PoolTable.Pocket((byte)pockets.Count, x, SizeZ / 2f - 1.2f, 1f));
        foreach (float x in new[] { -SizeX / 2f + 1.2f, SizeX / 2f - 1.2f })
            pockets.Add(PoolTable.Pocket((byte)pockets.Count, x, -SizeZ / 2f + 1.2f, 1.2f));
        SceneKit.Floor(SizeX, SizeZ, pockets.ToArray());
        SceneKit.Walls(SizeX, SizeZ);
        PoolTable.Bumper(0, new Vector3(0f, 0.5f, 2f), 0.8f);

        SceneKit.Make("TutorialManager", Vector3.zero).AddComponent<TutorialManager>();

        foreach (float x in lanes)
            SceneKit.PlayerSpawn(new Vector3(x, 0.5f, -2f), Character.FacingDirections.North);
        // Two more places to respawn; balls also spawn on player spawn points, and a player
        // respawns only on a free one.
        SceneKit.PlayerSpawn(new Vector3(-4f, 0.5f, -5f), Character.FacingDirections.North);
        SceneKit.PlayerSpawn(new Vector3(4f, 0.5f, -5f), Character.FacingDirections.North);
        // Placed from the last lane: the first ball, the one the bots' pool brain goes for, is
        // away from the first (scripted) player.
        for (int i = lanes.Length - 1; i >= 0; i--)
            SceneKit.PreSpawnedBall(new Vector3(lanes[i], 0.5f, -0.8f), PreSpawnBallType.None);
        SceneKit.BallSpawn(new Vector3(0f, 0.5f, -4.5f));
    }
}
