using System.Collections.Generic;
using System.Linq;
using DralaLio.BallComponent;
using DralaLio.Modifiers;
using DralaLio.Props;
using DralaLio.SpecialRules;
using PathCreation;
using UnityEngine;

/// <summary>
/// Jinx (hot potato): a ghost rises from the middle of a walled floor and hands the potato to a
/// random player; whoever holds it when the strike timer runs out is killed, and the ghost goes
/// on to the survivor closest to the body. The holder passes the potato on by kicking or stunning
/// a player, or with a ball he kicked or hit while it is still fast. The last survivor ends the
/// match; the finish order is the round's points (the first killed 0, the survivor the most).
/// </summary>
public class Jinx : ModeSetup
{
    private const float SizeX = 18f;
    private const float SizeZ = 12f;

    /// <summary>
    /// Where the ghost appears (LevelData.ballSpawnPoint).
    /// </summary>
    public static readonly Vector3 GhostSpawn = new Vector3(0f, 0.5f, 0f);

    /// <summary>
    /// Seconds of each strike timer in a match, one row per starting player count from 2: a
    /// match of n players strikes n - 1 times.
    /// </summary>
    public static readonly float[][] StrikeDelays =
    {
        new[] { 16f },
        new[] { 16f, 14f },
        new[] { 16f, 14f, 12f },
    };

    public override MultiplayerGameMode GameMode => MultiplayerGameMode.Jinx;

    public override void FillData(GameType game, MultiplayerModeData mode)
    {
        mode.multiplayerType = MultiplayerType.freeForAll;
        // The rules write the finish order into each player's goal; the round's points are
        // those goals as they stand.
        mode.pointSystem = PointSystem.onGoal;
        mode.scoringSystem = ScoringSystem.counted;
        mode.maxScore = 5;
        // One life: the ghost's kill takes it, and the player is out of the match.
        mode.playerCanRespawn = true;
        mode.playerHasLives = true;
        mode.playerMaxLives = 1;
        mode.sameModeForTieBreaker = true;
        UsePoolPresets(game, mode, 1, 2, 3);
        AddBallPool(game, "Ball", PreSpawnBallType.None);
        // The balls take the modifiers of the player who kicks them or wins a collision with them.
        foreach (GameObject ball in game.modeData.ballAvailable)
            ball.GetComponent<BallModifierController>().canTakeModifier = true;

        mode.specialRules.Add(Rules());
        GameDataLoader.Instance.jinxServer = Ghost();
    }

    /// <summary>
    /// The rules asset with its strike timers and the two modifiers the holder carries: the
    /// potato itself (a ball modifier, handed to the balls he kicks or wins against) and the
    /// player one (passes on a kick or a stun, raises his kicks and releases a tier).
    /// </summary>
    public static HotPotatoSpecialRules Rules()
    {
        HotPotatoSpecialRules rules = ScriptableObject.CreateInstance<HotPotatoSpecialRules>();
        rules.name = "HotPotatoSpecialRules";
        foreach (float[] row in StrikeDelays)
            rules.delayBetweenKill.Add(new HotPotatoSpecialRules.delays { delay = row.ToList() });

        HotPotatoModifierData potato = ScriptableObject.CreateInstance<HotPotatoModifierData>();
        potato.name = "HotPotato";
        potato.Type = ModifierDataType.HotPotato;
        potato.isBallModifier = true;
        potato.bmType = BallModifierType.HotPotato;
        rules.hotPotatoModifier = potato;

        ModifierData holder = ScriptableObject.CreateInstance<ModifierData>();
        holder.name = "HotPotatoPlayer";
        holder.Type = ModifierDataType.HotPotatoPlayer;
        holder.pmType = ModifierDataType.HotPotatoPlayer;
        rules.hotPotatoPlayerModifier = holder;
        return rules;
    }

    /// <summary>
    /// The ghost prefab: JinxGhostServer with its model and its spawn path. The path (in its own space, which the ghost turns each frame so that local -y looks
    /// at the target and local z is up) rises out of the floor, swings toward the target and comes
    /// back down to where it started, from where the ghost zooms to the target.
    /// </summary>
    public static GameObject Ghost()
    {
        GameObject go = Prefabs.Root("JinxGhost");
        GameObject model = new GameObject("JinxGhostModel");
        model.transform.SetParent(go.transform, false);
        GameObject pathObject = new GameObject("SpawnAnimationPath");
        pathObject.transform.SetParent(go.transform, false);
        PathCreator path = pathObject.AddComponent<PathCreator>();
        path.points = new List<Vector3>
        {
            new Vector3(0f, 0f, 0f),
            new Vector3(0f, 0.5f, 2f),
            new Vector3(0f, -1f, 3f),
            new Vector3(0f, -2f, 1.5f),
            new Vector3(0f, 0f, 0f),
        };

        JinxGhostServer ghost = go.AddComponent<JinxGhostServer>();
        ghost.model = model;
        ghost.spawnAnimationPath = path;
        ghost.speedAlongTrack = new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(0.5f, 1f), new Keyframe(1f, 1.5f));
        ghost.spawnAnimationDuration = 1f;
        ghost.animationSpeed = 8f;
        ghost.acceleration = 10f;
        return go;
    }

    public override LevelData LevelData()
    {
        LevelData data = base.LevelData();
        data.ballSpawnPoint = GhostSpawn;
        return data;
    }

    public override void BuildLevel(int bodies)
    {
        SceneKit.Floor(SizeX, SizeZ);
        SceneKit.Walls(SizeX, SizeZ);

        SceneKit.PlayerSpawns(5f, 3f);

        SceneKit.BallSpawn(new Vector3(-2.5f, 0.5f, 0f));
        SceneKit.BallSpawn(new Vector3(2.5f, 0.5f, 0f));
        SceneKit.BallSpawn(new Vector3(0f, 0.5f, -3f));
    }
}
