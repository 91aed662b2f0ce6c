using System.Collections.Generic;
using DralaLio.Props;
using DralaLio.SpecialRules;
using UnityEngine;

/// <summary>
/// Exalted Idol: an idol waits at the middle of a walled floor with holes. A player who walks up
/// to it picks it up and scores a point every second he carries it, at a slower carry speed; he
/// drops it when he falls (kicked or walking into a hole) or dies. A dropped idol left alone
/// drifts back to the middle, and one that falls below the floor is put back by the kill plane.
/// A match ends when a carrier reaches the round's points (roundMaxScore), and its round points
/// are the idol points (counted).
/// </summary>
public class ExaltedIdol : ModeSetup
{
    private const float SizeX = 20f;
    private const float SizeZ = 14f;
    private static readonly Vector3 IdolSpawn = new Vector3(0f, 0.5f, 0f);

    public override MultiplayerGameMode GameMode => MultiplayerGameMode.ExaltedIdol;

    public override void FillData(GameType game, MultiplayerModeData mode)
    {
        mode.multiplayerType = MultiplayerType.freeForAll;
        mode.pointSystem = PointSystem.onGoal;
        mode.scoringSystem = ScoringSystem.counted;
        mode.endCondition = EndCondition.achieveRoundGoal;
        mode.roundMaxScore = 10;
        mode.maxScore = 20;
        // Where the mode has a time of play, its time out also ends the match.
        mode.timeOutTriggerEndOfGame = true;
        mode.playerCanRespawn = true;
        mode.playerHasLives = false;
        mode.sameModeForTieBreaker = true;
        UsePoolPresets(game, mode, 1, 2, 2);
        AddBallPool(game, "Ball", PreSpawnBallType.None);

        IdolSpecialRules rules = ScriptableObject.CreateInstance<IdolSpecialRules>();
        rules.timeBetweenPoint = 1f;
        rules.playerSpeedWhenPicked = 4f;
        rules.idolSpeed = 0.1f;
        rules.timeToPickUp = 3f;
        mode.specialRules.Add(rules);

        SingletonMB<GameDataLoader>.Instance.idolServer = IdolPrefab();
    }

    /// <summary>
    /// The idol prefab: a body that falls when dropped, with one solid collider on its own object
    /// tagged Idol (the kill plane reads it there) on the pickup layer (the players' pickup scan).
    /// </summary>
    private static GameObject IdolPrefab()
    {
        GameObject go = Prefabs.Root("Idol");
        go.tag = "Idol";
        go.layer = SceneKit.PickupLayer;
        go.AddComponent<Rigidbody>();
        go.AddComponent<SphereCollider>().radius = 0.4f;
        go.AddComponent<IdolServer>().timeToPauseSpeedBoost = 0.5f;
        return go;
    }

    /// <summary>
    /// The idol bots kick a rival from closeForKickThreshold: within the player prefab's kick reach
    /// (maxDistanceToConnect 1.5 and the lunge), so that a kick at the thief connects.
    /// </summary>
    public override List<AIDifficultyData> Difficulties()
    {
        List<AIDifficultyData> list = base.Difficulties();
        foreach (AIDifficultyData data in list)
            data.closeForKickThreshold = 1.6f;
        return list;
    }

    public override LevelData LevelData()
    {
        LevelData data = base.LevelData();
        data.ballSpawnPoint = IdolSpawn;
        return data;
    }

    public override void BuildLevel(int bodies)
    {
        // Pockets in the corners and halfway along the long sides.
        List<Hole> holes = SceneKit.CornerHoles(SizeX, SizeZ, 1.2f, true);
        SceneKit.Floor(SizeX, SizeZ, holes.ToArray());
        SceneKit.Walls(SizeX, SizeZ);
        // Under the whole stage, deeper than a hole's drop: it returns what falls out.
        SceneKit.TriggerBox("KillPlane", new Vector3(0f, -10f, 0f), new Vector3(SizeX + 10f, 2f, SizeZ + 10f)).AddComponent<KillPlane>();

        SceneKit.PlayerSpawns(6f, 3f);

        SceneKit.BallSpawn(new Vector3(-3f, 0.5f, 0f));
        SceneKit.BallSpawn(new Vector3(3f, 0.5f, 0f));
    }
}
