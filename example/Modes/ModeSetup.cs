using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// One game mode's part of the start: its data and its level. Each mode is one subclass in
/// Modes/, named as the mode is on the command line (found by reflection).
/// </summary>
public abstract class ModeSetup
{
    public abstract MultiplayerGameMode GameMode { get; }

    /// <summary>
    /// The scene the mode's matches load (its one stage).
    /// </summary>
    public virtual string SceneName => GetType().Name;

    /// <summary>
    /// Chooses the mode's settings (type, points, scoring, end conditions, lives, rules, pools,
    /// the props of GameDataLoader.Instance); every other value keeps the data classes' own
    /// defaults. All the persistent holders exist by then.
    /// </summary>
    public abstract void FillData(GameType game, MultiplayerModeData mode);

    /// <summary>
    /// Builds the level of a loaded match scene (floor, walls, holes, spawn points, level
    /// objects); bodies is the number of players who need a start.
    /// </summary>
    public abstract void BuildLevel(int bodies);

    /// <summary>
    /// The scripted players' input script (InputScript format) when the command line gives none.
    /// </summary>
    public virtual string DefaultInput => InputScript.Default;

    /// <summary>
    /// The level's own data (LevelDataHolder).
    /// </summary>
    public virtual LevelData LevelData() => ScriptableObject.CreateInstance<LevelData>();

    /// <summary>
    /// The bots' profiles for this mode, one per level, with the data class's values.
    /// </summary>
    public virtual List<AIDifficultyData> Difficulties()
    {
        List<AIDifficultyData> list = new List<AIDifficultyData>();
        void Profiles(MultiplayerGameMode gameMode)
        {
            foreach (BotLevel level in Enum.GetValues(typeof(BotLevel)))
            {
                AIDifficultyData data = ScriptableObject.CreateInstance<AIDifficultyData>();
                data.gameMode = gameMode;
                data.botLevel = level;
                list.Add(data);
            }
        }
        Profiles(GameMode);
        // Discoball (the tutorial) fights with the Ffa brain, which takes the Ffa profiles.
        if (GameMode == MultiplayerGameMode.Discoball)
            Profiles(MultiplayerGameMode.Ffa);
        return list;
    }

    /// <summary>
    /// Makes the mode keep its balls on the field by the pool presets (GamePresetData.poolPresets,
    /// one per player count from 2) and returns them.
    /// </summary>
    protected static List<PoolPresetData> UsePoolPresets(GameType game, MultiplayerModeData mode)
    {
        mode.usePoolPresets = true;
        game.modeData.usePoolPresets = true;
        return game.modeData.poolPresets;
    }

    /// <summary>
    /// The pool presets with the same counts for every player count: from min to max balls on the
    /// field, aiming at targeted.
    /// </summary>
    protected static List<PoolPresetData> UsePoolPresets(GameType game, MultiplayerModeData mode, int min, int targeted, int max)
    {
        List<PoolPresetData> presets = UsePoolPresets(game, mode);
        foreach (PoolPresetData preset in presets)
        {
            preset.minBallCount = min;
            preset.targetedBallCount = targeted;
            preset.maxBallCount = max;
        }
        return presets;
    }

    /// <summary>
    /// The two playing teams (GameGeneralData.teamSetupDatas), named as the mode names them:
    /// entry 0 is team 1 (TeamA, Red), entry 1 team 2 (TeamB, Blue).
    /// </summary>
    protected static void Teams(GameType game, string nameA, string nameB)
    {
        TeamSetupData teamA = ScriptableObject.CreateInstance<TeamSetupData>();
        teamA.name = nameA;
        teamA.teamId = (byte)Team.TeamA;
        TeamSetupData teamB = ScriptableObject.CreateInstance<TeamSetupData>();
        teamB.name = nameB;
        teamB.teamId = (byte)Team.TeamB;
        game.gameGeneralData.teamSetupDatas = new[] { teamA, teamB };
    }

    /// <summary>
    /// Registers a ball and a pool of type T that spawns it with Addressables and makes the mode
    /// use them. The ball's neutral preset is preset, and build finishes it (a timer, spikes, an
    /// owner); a pool that is not random spawns only when the rules ask (the football's kick-off,
    /// the golden ball); its balls leave a spawn tube in speedStateOnSpawn (Neutral unless given).
    /// </summary>
    protected static void AddBallPool<T>(GameType game, string ballName, PreSpawnBallType type, float weight = 1f,
        BallModifierType preset = BallModifierType.None, Action<GameObject> build = null, bool random = true,
        SpeedState speedStateOnSpawn = default) where T : BallPool
    {
        GameObject ball = Prefabs.Ball(ballName, preset);
        build?.Invoke(ball);
        Addressables.Register(ballName, ball);
        T pool = Prefabs.BallPool<T>(ballName + "Pool", ballName, type, weight, random);
        pool.speedStateOnSpawn = speedStateOnSpawn;
        Addressables.Register(ballName + "Pool", pool.gameObject);
        game.gameGeneralData.ballPools = game.gameGeneralData.ballPools.Append(new AssetReferenceGameObject(ballName + "Pool")).ToArray();
        game.modeData.ballAvailable.Add(ball);
    }

    /// <summary>
    /// A plain ball pool: random, its balls Neutral when they spawn.
    /// </summary>
    protected static void AddBallPool(GameType game, string ballName, PreSpawnBallType type, float weight = 1f) =>
        AddBallPool<BallPool>(game, ballName, type, weight);

    /// <summary>
    /// The rainbow pool (type Rainbow), whose ball carries a BallOwner: each ball the pool spawns
    /// goes to the player who owns the fewest.
    /// </summary>
    protected static void AddRainbowPool(GameType game, string ballName) =>
        AddBallPool<RainbowBallPool>(game, ballName, PreSpawnBallType.Rainbow, build: ball => ball.AddComponent<BallOwner>());

    public static IEnumerable<Type> All() =>
        typeof(ModeSetup).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(ModeSetup)) && !t.IsAbstract);
}
