using System.Collections.Generic;
using DralaLio.BallComponent;
using DralaLio.PlayerComponents;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// The prefabs a match loads through Addressables, built as the editor would hold them: each one
/// under an inactive root kept across scenes, so nothing on it wakes and its clones are active.
/// Component order matters: a player's abilities run in component order.
/// </summary>
public static class Prefabs
{
    public const string PlayerKey = "Player";

    private static Transform holder;

    private static Transform Holder()
    {
        if (holder == null)
        {
            GameObject root = new GameObject("Prefabs");
            root.SetActive(false);
            Object.DontDestroyOnLoad(root);
            holder = root.transform;
        }
        return holder;
    }

    /// <summary>
    /// A prefab's root object, under the inactive holder kept across scenes.
    /// </summary>
    public static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(Holder(), false);
        return go;
    }

    private static AnimationCurve Line(float from, float to) => new AnimationCurve(new Keyframe(0f, from), new Keyframe(1f, to));

    /// <summary>
    /// A capsule child slightly larger than the body's controller: the collider that touches
    /// balls and players (firstCollider), tagged and layered for the kick casts.
    /// </summary>
    private static CapsuleCollider Shell(GameObject root, string tag, int layer, float radius)
    {
        GameObject shell = new GameObject(root.name + "Collider");
        shell.transform.SetParent(root.transform, false);
        shell.tag = tag;
        shell.layer = layer;
        CapsuleCollider capsule = shell.AddComponent<CapsuleCollider>();
        capsule.radius = radius;
        capsule.height = 2f * radius;
        return capsule;
    }

    private static CharacterController Body(GameObject root, float radius)
    {
        Rigidbody rigidbody = root.AddComponent<Rigidbody>();
        rigidbody.isKinematic = true;
        rigidbody.useGravity = false;
        CharacterController controller = root.AddComponent<CharacterController>();
        controller.radius = radius;
        controller.height = 2f * radius;
        return controller;
    }

    private static GameObject Model(GameObject root)
    {
        GameObject model = new GameObject(root.name + "Model");
        model.transform.SetParent(root.transform, false);
        return model;
    }

    /// <summary>
    /// What the game moves (a player or a ball): the root on its layer, tagged as its collider
    /// is (a contact's Collision.gameObject is the body's object, whose tag ButtonController and
    /// BallSpawnerTag read), its body, shell and model, the item T wired to them, and the
    /// components every item uses.
    /// </summary>
    private static T Item<T>(string name, string tag, int layer, float shellRadius) where T : ComponentManager
    {
        GameObject go = Root(name);
        go.layer = layer;
        go.tag = tag;
        CharacterController controller = Body(go, 0.5f);
        CapsuleCollider shell = Shell(go, tag, layer, shellRadius);
        GameObject model = Model(go);

        T item = go.AddComponent<T>();
        item.firstCollider = shell;
        item.secondCollider = controller;
        item.model = model;

        go.AddComponent<BallImpactDetection>();
        go.AddComponent<BallSpeedState>();
        go.AddComponent<AimPrediction>().maxDistance = 10f;
        go.AddComponent<BallSize>();
        return item;
    }

    /// <summary>
    /// The player: PlayerItem with every component it, ComponentManager and AIController use,
    /// every brain, and the bots' difficulty profiles.
    /// </summary>
    public static GameObject Player(List<AIDifficultyData> difficulties)
    {
        PlayerItem item = Item<PlayerItem>("Player", "Player", SceneKit.PlayerLayer, 0.55f);
        GameObject go = item.gameObject;
        GameObject model = item.model;
        item.Rigidbody = go.GetComponent<Rigidbody>();
        item.characterController = go.GetComponent<CharacterController>();
        item.ActionsData = ScriptableObject.CreateInstance<PlayerActionsData>();

        PlayerController playerController = go.AddComponent<PlayerController>();
        playerController.mass = 1f;
        playerController.friction = 10f;
        playerController.bounciness = 1f;
        playerController.radiusOffset = 0.05f;
        playerController.wallLayer = 1 << SceneKit.WallLayer;
        playerController.standUpAfterImpactSpeedCurve = Line(1f, 0f);

        // Abilities, in the order they run: movement before kick, queue before standing.
        PlayerMovement movement = go.AddComponent<PlayerMovement>();
        movement.rotationSpeed = 360f;
        go.AddComponent<PlayerOrientation>();
        PlayerQueue queue = go.AddComponent<PlayerQueue>();
        queue.minForce = 8f;
        queue.maxForce = 20f;
        queue.maxChargeTime = 1f;
        queue.maxAimRotSpeed = 720f;
        queue.aimSpringK = 100f;
        queue.aimSpringDampingCoef = 20f;
        PlayerStanding standing = go.AddComponent<PlayerStanding>();
        SceneKit.Set(standing, "magnitudeTreshold", 0.5f);
        PlayerKick kick = go.AddComponent<PlayerKick>();
        kick.kickCooldownDuration = 0.3f;
        kick.maxDistanceToConnect = 1.5f;
        kick.minDistBetweenBalls = 1.05f;
        kick.kickRayCastAngle = 90f;
        kick.preKickRayCastAngle = 90f;
        kick.forwardJump = Line(1f, 0f);
        kick.forwardJumpDuration = 0.2f;
        kick.forwardJumpSpeed = 8f;
        kick.forwardJumpConnectSpeed = 10f;
        kick.forwardJumpConnectSpeedLockedTarget = 10f;
        kick.aimTime = 1f;
        kick.aimMaxAngle = 90f;
        kick.aimSpringK = 100f;
        kick.aimSpringDampingCoef = 20f;
        kick.maxAimRotSpeed = 720;
        kick.interKickPushBack = Line(1f, 0f);
        kick.interKickSpeed = 8f;
        kick.interKickDuration = 0.2f;
        kick.timeToForgetInterKickCount = 1f;
        go.AddComponent<PlayerBallRollControl>();
        go.AddComponent<PlayerPickable>().carriedHolder = model.transform;
        PlayerPickable pickable = go.GetComponent<PlayerPickable>();
        pickable.pickupRange = 1.2f;
        pickable.pickUpLayer = 1 << SceneKit.PickupLayer;
        pickable.pickupTime = 0.2f;
        pickable.pickupDistanceOverTime = Line(0f, 1f);
        pickable.pickupHeightOverTime = Line(0f, 1f);

        go.AddComponent<PlayerEffectManager>();
        go.AddComponent<PlayerModifierManager>().modifierScriptsHolder = model;
        go.AddComponent<TimerExploseBall>();
        item.character = go.AddComponent<Character>();
        item.playerController = playerController;
        item.playerMovement = movement;
        item.playerOrientation = go.GetComponent<PlayerOrientation>();
        item.playerQueue = queue;
        item.playerStanding = standing;
        item.playerKick = kick;
        item.playerPickable = go.GetComponent<PlayerPickable>();
        item.playerEffectManager = go.GetComponent<PlayerEffectManager>();
        item.playerModifierManager = go.GetComponent<PlayerModifierManager>();
        item.playerTimerExplose = go.GetComponent<TimerExploseBall>();
        // The player's explode timer (BallExplode, Dodgeball): 3 s in the other half, a blink 1 s before.
        item.playerTimerExplose.isPlayer = true;
        item.playerTimerExplose.lifeSpan = 3f;
        item.playerTimerExplose.blinkTime = 1f;

        AIController ai = go.AddComponent<AIController>();
        ai.player = item;
        ai.AiDifficulty = difficulties;
        item.aiController = ai;
        go.AddComponent<FfaAI>();
        go.AddComponent<PoolAI>();
        go.AddComponent<SumoAI>();
        go.AddComponent<FootballAI>();
        go.AddComponent<TennisAI>();
        go.AddComponent<IdolAI>();
        go.AddComponent<JinxAI>();
        return go;
    }

    /// <summary>
    /// A ball: BallItem and the components it and ComponentManager use.
    /// </summary>
    public static GameObject Ball(string name, BallModifierType neutralPreset = BallModifierType.None)
    {
        BallItem item = Item<BallItem>(name, "Ball", SceneKit.BallLayer, 0.5f);
        GameObject go = item.gameObject;
        BallController ballController = go.AddComponent<BallController>();
        ballController.mass = 1f;
        ballController.friction = 4f;
        ballController.bounciness = 1f;
        ballController.radiusOffset = 0.05f;
        ballController.wallLayer = 1 << SceneKit.WallLayer;
        item.BallController = ballController;
        BallModifierController modifiers = go.AddComponent<BallModifierController>();
        modifiers.neutralPreset = neutralPreset;
        modifiers.modifierScriptsHolder = item.model;
        item.BallModifierController = modifiers;
        go.AddComponent<BallSpawnerTag>();
        return go;
    }

    /// <summary>
    /// A ball pool prefab (a pool of type T) whose balls load from ballKey.
    /// </summary>
    public static T BallPool<T>(string name, string ballKey, PreSpawnBallType type, float weight, bool random) where T : global::BallPool
    {
        GameObject go = Root(name);
        T pool = go.AddComponent<T>();
        pool.type = type;
        pool.weight = weight;
        pool.canBeRandomlySpawn = random;
        SceneKit.Set(pool, "ballPrefabAssetReference", new AssetReferenceGameObject(ballKey));
        return pool;
    }
}
