using BrunoMikoski.AnimationSequencer;
using DralaLio.BallComponent;
using UnityEngine;

/// <summary>
/// Level objects of the pool modes (BilliardBattle, Discoball), built as their scenes hold them:
/// pocket holes, bouncers and spawn tubes (the rainbow ball pool is ModeSetup.AddRainbowPool).
/// </summary>
public static class PoolTable
{
    /// <summary>
    /// A pocket: a hole that is a goal from the start (the pool brain shoots at goal holes).
    /// What drops in is printed as a "[Level] Pocket" line (with the ball's owner and the last
    /// player who hit it) before the game scores it.
    /// </summary>
    public static Hole Pocket(byte id, float x, float z, float halfSize)
    {
        Hole hole = SceneKit.Hole(id, x, z, halfSize);
        hole.isGoal = true;
        hole.OnBallDetected += (item, into) =>
        {
            PlayerItem last = item.BallImpactDetection.lastImpact;
            Debug.Log("[Level] Pocket " + into.Id + ": " + What(item) + ", last hit by " + (last != null ? "player " + last.Id : "nobody"));
        };
        return hole;
    }

    /// <summary>
    /// A ball (with its owner, if any) or a player, as the "[Level]" lines name them.
    /// </summary>
    public static string What(ComponentManager item)
    {
        BallItem ball = item as BallItem;
        return ball != null ? "ball " + ball.Id + (ball.BallOwner != null ? " of player " + ball.BallOwner.GetOwner().PlayerId : "") : "player " + item.Id;
    }

    /// <summary>
    /// A round bumper on the wall layer, tagged Bouncer, with the Bouncer's sound player and
    /// squash animation. Each bounce it gives is printed as a "[Level] Bounce" line.
    /// </summary>
    public static Bouncer Bumper(int index, Vector3 position, float radius)
    {
        GameObject go = SceneKit.Make("Bouncer" + index, position);
        go.layer = SceneKit.WallLayer;
        go.tag = "Bouncer";
        CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
        capsule.radius = radius;
        capsule.height = 2f + 2f * radius;
        go.AddComponent<SoundPlayer>();
        Bouncer bouncer = go.AddComponent<Bouncer>();
        SceneKit.Set(bouncer, "bounce", go.AddComponent<AnimationSequencerController>());
        go.AddComponent<BounceLog>().index = index;
        return bouncer;
    }

    /// <summary>
    /// A spawn tube at the edge of the floor: a ball waits in it (at preSpawnPoint, behind the
    /// wall, on a ledge of its own) for 1.9 s, then leaves from spawnPoint along the tube's right
    /// axis (the direction given). Its repealer first pushes whatever stands at the exit back
    /// into the room.
    /// </summary>
    public static BallSpawner Tube(byte id, Vector3 exit, Vector3 into, Vector3 inside)
    {
        GameObject go = SceneKit.Make("Tube" + id, exit);
        go.transform.rotation = Quaternion.Euler(0f, -System.MathF.Atan2(into.z, into.x) * Mathf.Rad2Deg, 0f);
        go.AddComponent<SphereCollider>().isTrigger = true;
        BallSpawner tube = go.AddComponent<BallSpawner>();
        tube.Id = id;
        tube.radius = 1f;
        tube.spawnPoint = SceneKit.Make("SpawnPoint", exit, go.transform).transform;
        tube.preSpawnPoint = SceneKit.Make("PreSpawnPoint", inside, go.transform).transform;
        SceneKit.Make("TubeLedge", inside - new Vector3(0f, 1f, 0f)).AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 2f);

        GameObject repel = SceneKit.Make("Repealer", exit - into.normalized, go.transform);
        SphereCollider area = repel.AddComponent<SphereCollider>();
        area.isTrigger = true;
        area.radius = 2f;
        BallDetector detector = repel.AddComponent<BallDetector>();
        BallRepealer repealer = repel.AddComponent<BallRepealer>();
        SceneKit.Set(repealer, "ballDetector", detector);
        SceneKit.Set(repealer, "maxDistanceToStun", 2f);
        SceneKit.Set(repealer, "maxPushForce", 8f);
        SceneKit.Set(repealer, "playerStunDuration", 0.5f);
        SceneKit.Set(tube, "ballRepealer", repealer);
        return tube;
    }

}

/// <summary>
/// Watches one bouncer for the host: a ball or player that touches it moving toward it and
/// leaves moving away, once the game has resolved that tick's impacts, is printed with its speed
/// tier before and after (the bouncer raises it one tier, up to Devestating).
/// </summary>
public class BounceLog : MonoBehaviour
{
    public int index;
    private ComponentManager item;
    private SpeedState before;
    private Vector3 velocityBefore;

    private Vector3 Away(ComponentManager target)
    {
        Vector3 away = target.transform.position - transform.position;
        away.y = 0f;
        return away;
    }

    private void OnCollisionEnter(Collision collision)
    {
        ComponentManager touched = collision.gameObject.GetComponentInParent<ComponentManager>();
        if (touched == null || item != null)
            return;
        item = touched;
        before = touched.BallSpeedState.speedState;
        velocityBefore = touched.ItemController.GetCurrentVelocity();
    }

    private void LateUpdate()
    {
        if (item == null)
            return;
        Vector3 away = Away(item);
        if (Vector3.Dot(velocityBefore, away) < 0f && Vector3.Dot(item.ItemController.GetCurrentVelocity(), away) > 0f)
        {
            Debug.Log("[Level] Bounce: " + PoolTable.What(item) + " off Bouncer" + index + ", tier " + before + " -> " + item.BallSpeedState.speedState);
        }
        item = null;
    }
}
