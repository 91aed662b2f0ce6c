/*
 * Queues the physics contacts that players and balls report, and resolves them once per Tick in
 * the order they arrived, then empties the queue. CollisionEnter adds an entry only when the same
 * pair, in either order, is not already queued, while CollisionStay always adds one. Each entry
 * goes to ProcessCollisionEnter or ProcessCollisionStay, which send wall-layer contacts to
 * CollisionWithWall and item-to-item contacts to OnCollision. CollisionWithWall reflects the item
 * off the nearest ray hit on the wall. OnCollision rewinds two overlapping items to their touching
 * point, separates them, and gives them elastic or standing-kick velocities and new speed states.
 * Both report events through the level manager's Sender, and OnCollision also fires
 * Property_ImpactPunch.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DralaLio;
using DralaLio.BallComponent;
using DralaLio.CameraComponents;
using DralaLio.Modifiers;
using DralaLio.PlayerComponents;
using UnityEngine;

/// <summary>
/// One queued contact: the item that reported it, the Unity collision it received, and whether it
/// came from an enter callback or a stay callback.
/// </summary>
public struct CollisionInfo
{
    public ComponentManager Item;
    public Collision Collision;
    public CollisionType CollisionType;

    public CollisionInfo(ComponentManager item, Collision collision, CollisionType collisionType)
    {
        Item = item;
        Collision = collision;
        CollisionType = collisionType;
    }

    public override bool Equals(object obj)
    {
        CollisionInfo otherCollisionInfo;
        if (obj is CollisionInfo info)
        {
            otherCollisionInfo = info;
        }
        else
        {
            return false;
        }
        // Two entries are equal when they join the same two GameObjects, compared by instance ID
        // in either order, so A hitting B matches B hitting A. CollisionType is not compared, so a
        // queued stay entry also matches a later enter for the same pair.
        return (Item.gameObject.GetInstanceID().Equals(otherCollisionInfo.Item.gameObject.GetInstanceID()) && Collision.gameObject.GetInstanceID().Equals(otherCollisionInfo.Collision.gameObject.GetInstanceID())) || (Item.gameObject.GetInstanceID().Equals(otherCollisionInfo.Collision.gameObject.GetInstanceID()) && Collision.gameObject.GetInstanceID().Equals(otherCollisionInfo.Item.gameObject.GetInstanceID()));
    }
    
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

public class ImpactManager : SingletonMB<ImpactManager>
{
    /// <summary>
    /// Layers treated as walls. A contact whose GameObject is on one of these layers goes through
    /// CollisionWithWall.
    /// </summary>
    [SerializeField] private LayerMask wallLayer;

    // Event

    public PropertyEvent<AddPunchParams> Property_AddPunch = new PropertyEvent<AddPunchParams>();
    /// <summary>
    /// Fired by OnCollision with the centre-line direction and the higher speed state of the pair.
    /// </summary>
    public PropertyEvent<ImpactPunchParams> Property_ImpactPunch = new PropertyEvent<ImpactPunchParams>();
    
    /// <summary>
    /// Contacts waiting for the next Tick. CollisionEnter and CollisionStay fill it, and the end of
    /// Tick or ClearCollisions empties it.
    /// </summary>
    private List<CollisionInfo> collisions = new List<CollisionInfo>();

    private LevelManagerServer levelManager;

    private Dictionary<ComponentManager, List<Vector2>> collidedWithWalls;
    /// <summary>
    /// Items that touched a FlippKill-tagged object since the last Tick. A later contact with any
    /// other wall then kills a player item.
    /// </summary>
    private List<ComponentManager> collidedWithFlippKill;

    // Use this for initialization
    void Start()
    {
        levelManager = SingletonMB<LevelManagerServer>.Instance;
        // The per-tick collections are created here, so Tick must not run before Start.
        collidedWithWalls = new Dictionary<ComponentManager, List<Vector2>>();
        collidedWithFlippKill = new List<ComponentManager>();
    }

    public void CollisionEnter(ComponentManager componentManager, Collision collision)
    {
        CollisionInfo collisionInfo = new CollisionInfo(componentManager, collision, CollisionType.CollisionEnter);
        // Contains goes through CollisionInfo.Equals, so an enter is dropped when any entry for
        // the same pair is already queued, in either order and of either type. A contact reported
        // by both bodies is therefore processed once.
        if (collisions.Contains(collisionInfo)) return;
        collisions.Add(collisionInfo);
    }
    
    public void ClearCollisions()
    {
        collisions.Clear();
    }

    public void CollisionStay(ComponentManager componentManager, Collision collision)
    {
        CollisionInfo collisionInfo = new CollisionInfo(componentManager, collision, CollisionType.CollisionStay);
        // Stays are never deduplicated, so both bodies of a stay contact each add an entry every
        // time they report it.
        collisions.Add(collisionInfo);
    }
    
    public void Tick()
    {
        // Both lists hold only what happens within one pass, so they are reset even when the queue
        // is empty.
        collidedWithWalls.Clear();
        collidedWithFlippKill.Clear();
        if (collisions.Count == 0) return;
        // Entries run in the order they were reported, and later entries see the positions and
        // velocities that earlier ones set.
        for (int i = 0; i < collisions.Count; i++)
        {
            CollisionInfo collisionInfo = collisions[i];
            switch (collisionInfo.CollisionType)
            {
                case CollisionType.CollisionEnter:
                    ProcessCollisionEnter(collisionInfo.Item, collisionInfo.Collision);
                    break;
                case CollisionType.CollisionStay:
                    ProcessCollisionStay(collisionInfo.Item, collisionInfo.Collision);
                    break;
            }
        }

        collisions.Clear();
    }
    private void ProcessCollisionEnter(ComponentManager componentManager, Collision collision)
    {
        // An entry can outlive its bodies between being reported and the Tick that processes it.
        // Such entries are logged and skipped.
        if (componentManager == null || collision == null || collision.collider == null)
        {
            Debug.Log("whoops something was missing");
            return;
        }
        if (PhysicsUtils.LayerInMask(wallLayer, collision.gameObject.layer))
        {
            CollisionWithWall(componentManager, collision);
            BallItem ball = componentManager as BallItem;
            // A ball that is not being kicked triggers its modifiers' impact hook on each wall
            // enter.
            if (ball != null && !ball.IsGettingKicked()) ball.BallModifierController.InvokeOnImpact();
        }

        PlayerItem player = componentManager as PlayerItem;


        // Player contacts go to OnCollision with the reporting player as item1. Ball contacts take
        // the same path with the ball as item1. Any other item stops after its wall handling.
        if (player != null)
        {
            if (collision.collider.CompareTag("Ball"))
            {
                BallItem item2 = collision.gameObject.GetComponent<BallItem>();
                OnCollision(player, item2);
            }

            if (collision.collider.CompareTag("Player"))
            {
                PlayerItem item2 = collision.gameObject.GetComponent<PlayerItem>();
                OnCollision(player, item2);
                return;
            }
        }
        else
        {
            BallItem ball = componentManager as BallItem;

            if (ball == null) return;
            if (collision.collider.CompareTag("Ball"))
            {
                BallItem item2 = collision.gameObject.GetComponent<BallItem>();
                OnCollision(ball, item2);
            }

            if (collision.collider.CompareTag("Player"))
            {
                PlayerItem item2 = collision.gameObject.GetComponent<PlayerItem>();
                OnCollision(ball, item2);
            }
        }
    }
    public void ProcessCollisionStay(ComponentManager componentManager, Collision collision)
    {
        // As for an Enter, an entry whose body has since been destroyed is dropped.
        if (componentManager == null || collision == null || collision.collider == null)
            return;
        // Wall handling runs on every stay report, so an item resting against a wall can be
        // repositioned and reflected on every tick it stays in contact.
        if (PhysicsUtils.LayerInMask(wallLayer, collision.gameObject.layer))
        {
            CollisionWithWall(componentManager, collision);
        }

        PlayerItem player = componentManager as PlayerItem;

        if (player != null)
        {
            // Only a rolling player pushes through stays. Ball stays never reach OnCollision.
            if (!player.IsRolling())
                return;
            if (collision.collider.CompareTag("Ball"))
            {
                BallItem item2 = collision.gameObject.GetComponent<BallItem>();
                // Stays spawn no effects. bypass makes OnCollision confirm with a sphere cast that
                // the player is moving into the other item before anything moves.
                OnCollision(player, item2, false, true);
            }

            if (collision.collider.CompareTag("Player"))
            {
                PlayerItem item2 = collision.gameObject.GetComponent<PlayerItem>();
                OnCollision(player, item2, false, true);
            }
        }
    }

    public void OffTickCollisionWithWalls(ComponentManager item, Collision wall)
    {
        // Resolves a wall contact right away instead of waiting for Tick. Any FlippKill marks it
        // records stay until the next Tick clears them.
        CollisionWithWall(item, wall);
    }

    /// <summary>
    /// Order matters here. The kill check, the standing check and the events run before the
    /// bounce, and the destructible takes its one hit just before it. A standing player, or a
    /// destructible broken without a rebound first, stops before any position or velocity change.
    /// </summary>
    private void CollisionWithWall(ComponentManager item, Collision wall)
    {
        // Check FlippKill
        if (wall.gameObject.CompareTag("FlippKill"))
        {
            // The item is added on each FlippKill touch, so it can appear several times. Contains
            // below still works.
            collidedWithFlippKill.Add(item);
        }

        if (collidedWithFlippKill.Contains(item))
        {
            // The kill only fires when, after a FlippKill touch, the same item hits something
            // tagged neither FlippKill nor Flipper. Touching the FlippKill object or a Flipper
            // alone never kills.
            if (!wall.gameObject.CompareTag("FlippKill") && !wall.gameObject.CompareTag("Flipper"))
            {
                if (item is PlayerItem player)
                {
                    SingletonMB<LevelManagerServer>.Instance.Sender.PlayerKillEvent(item.Id, player.transform.position);
                    // The kill is first sent through Sender, then processed on the server with the
                    // impact giver and the impact history. The method continues afterwards.
                    SingletonMB<LevelManagerServer>.Instance.ProcessPlayerKilled(player, killReason.Flippkill, item.BallImpactDetection.GetImpactToGive(), true, item.BallImpactDetection.impactHistory);
                }
            }
        }
        
        Flipper flipper = null;
        if (wall.gameObject.CompareTag("Flipper"))
        {
            flipper = wall.gameObject.GetComponent<Flipper>();
        }

        // Check if player is in standing mode
        if (!wall.gameObject.CompareTag("Flipper") || (flipper != null && !flipper.ShouldBounce())) {
            PlayerItem player = item as PlayerItem;
            if (player != null)
            {
                if (player.playerController.IsStandingUp)
                {
                    player.playerController.StopStandUpAfterImpact();
                    player.GetPlayerStanding().StandUp();
                }
                
                if(player.playerController.IsStanding())
                    return;
            }
        }

        // At least one contact is needed. Contact 0 supplies the point for the LED, callback and
        // destructible effects.
        Vector3 vec3Collision = wall.GetContact(0).point;
        {
            // Check Led Panel
            if (wall.gameObject.CompareTag("LEDWalls"))
            {
                LedPanelGroupServer ledWalls = wall.gameObject.GetComponent<LedPanelGroupServer>();
                if (ledWalls != null)
                {
                    levelManager.Sender.LedPanelImpact(ledWalls.Id, vec3Collision);
                }
            }

            // Call impact callback
            WallColliderCallback callback = wall.gameObject.GetComponent<WallColliderCallback>();
            if (callback != null)
            {
                callback.Hit(vec3Collision);
            }

            float impactForce = 0;
            // An item that is not rolling reports zero force before scaling.
            if (item.IsRolling())
                impactForce += item.ItemController.GetCurrentVelocity().magnitude;
            impactForce = SingletonMB<GameType>.Instance.gamePhysicData.GetCollisionWithBallScaled(impactForce);
            byte itemId = item.Id;
            bool isPlayer = item is PlayerItem;
            levelManager.Sender.WallCollisionEvent(itemId, isPlayer,impactForce);
        }

        Vector3 direction = item.ItemController.GetCurrentVelocity().normalized;
        // A motionless item has no path to trace and is not bounced, except by a Flipper. In that
        // case the direction is the reversed contact normal, flattened onto the XZ plane.
        if (direction.magnitude == 0 && wall.gameObject.CompareTag("Flipper") == false) return;
        if (direction.magnitude == 0 && wall.gameObject.CompareTag("Flipper"))
        {
            direction = new Vector3(-wall.GetContact(0).normal.x, 0, -wall.GetContact(0).normal.z);
        }

        Vector3 itemPosition = item.ItemController.GetPreviousPos();

        // Rotating the direction by 90 degrees about Y gives the sideways axis used to spread the
        // rays across the item's width.
        Vector3 sidewaysDirection = Quaternion.Euler(0, -90, 0) * direction;
        float width = item.BallSize.Radius;

        List<RaycastHit> hits = new List<RaycastHit>();

        // Seven parallel rays start at sideways offsets of radius, two thirds, one third, zero,
        // and the matching negatives. With radius 0.6 the offsets are 0.6, 0.4, 0.2, 0, -0.2, -0.4
        // and -0.6. Each ray is tested only against this wall's collider, up to 2 units, starting
        // from the position before this step's move.
        for (int i = 0; i < 7; i++)
        {
            Ray r = new Ray((itemPosition + sidewaysDirection * width), direction.normalized);
            if (wall.collider.Raycast(r, out RaycastHit hit, 2f))
            {
                hits.Add(hit);
            }
            width -= item.BallSize.Radius / 3f;
        }

        // The hit nearest the previous position wins if it is closer than 10 units. With no hits
        // there is no surface to bounce off, and nothing changes beyond the events already sent.
        float closestDist = 10f;
        RaycastHit selectedHit = new RaycastHit();
        if (hits.Count > 0)
        {
            for (int i = 0; i < hits.Count; i++)
            {
                float dist = Vector3.Distance(hits[i].point, itemPosition);
                if (dist < closestDist)
                {
                    selectedHit = hits[i];
                    closestDist = dist;
                }
            }
        }
        else
        {
            return;
        }


        // From here on only the XZ plane is used. The item is placed at this point, pushed out
        // along the hit normal by radius plus radiusOffset, keeping its current height. Its
        // theoretical velocity is then reflected about the same normal.
        Vector2 itemPosAfterImpact = new Vector2(selectedHit.point.x, selectedHit.point.z);
        Vector2 normal = new Vector2(selectedHit.normal.x, selectedHit.normal.z);

        // Check Destructible
        if (wall.gameObject.CompareTag("Destructible"))
        {
            Destructible destr = wall.gameObject.GetComponent<Destructible>();

            // The last impact giver, which may be null, is handed to TakeImpact.
            PlayerItem playerImpactGiver = item.BallImpactDetection.GetImpactToGive();
            // Becomes true when the item carries a SpikeBall among its children, and is passed to
            // TakeImpact.
            bool ignore = false;

            //SpikeBall brokedown destructive block
            if (item.GetComponentInChildren<SpikeBall>())
            {
                Debug.Log("DEAD CA POTO");
                ignore = true;
            }

            // Check if destr has to be respawned via speedstate reset
            if (destr.shouldResetSpeedState)
            {
                item.BallSpeedState.ResetChangeSpeedState();
            }

            // Ignore collision from kick
            if(playerImpactGiver != null)
            {
                destr.TakeImpact(item.BallSpeedState.priority, vec3Collision, playerImpactGiver, ignore);
            }
            else
            {
                destr.TakeImpact(item.BallSpeedState.priority, vec3Collision, null, ignore);
            }

            // if no rebound and object breaking behind, return
            if (destr.hasBeenBrocken && !destr.shouldReboundFirst)
            {
                Debug.Log("Pas de rebond");
                // A break with no rebound leaves position and velocity untouched, so the item
                // keeps its course.
                return;
            }
        }

        // Add updated position
        item.transform.position =
            new Vector3(itemPosAfterImpact.x, item.transform.position.y, itemPosAfterImpact.y) +
            new Vector3(normal.x, 0, normal.y) * (item.BallSize.Radius + item.ItemController.radiusOffset);

        // Compute new direction
        Vector3 dirAfterImpact = Vector3.Reflect(item.ItemController._theoreticalVelocity, new Vector3(normal.x, 0, normal.y));

        // Both tags need a Bouncer component on the same object. The reflection is bent toward the
        // normal by bouncerForce as a Slerp fraction: 0 keeps the mirrored direction and 1 gives
        // the normal. A Flipper then replaces the result with the normal itself.
        if (wall.gameObject.CompareTag("Bouncer") || wall.gameObject.CompareTag("Flipper"))
        {
            Bouncer bouncer = wall.gameObject.GetComponent<Bouncer>();
            dirAfterImpact = Vector3.Slerp(dirAfterImpact, new Vector3(normal.x, 0, normal.y), bouncer.bouncerForce);
            if (wall.gameObject.CompareTag("Flipper")){
                dirAfterImpact = new Vector3(normal.x, 0, normal.y);
            }

            // A bounce raises the speed state. A stunned item is lifted to Kick and given the Kick
            // speed. If the bent direction is shorter than 0.1, the normal is used instead before
            // scaling.
            item.BallSpeedState.UpgradeSpeedState();
            if (item.BallSpeedState.speedState == SpeedState.Stun)
            {
                item.BallSpeedState.SetSpeedState(SpeedState.Kick);
                if (Vector3.Magnitude(dirAfterImpact) < 0.1f)
                {
                    dirAfterImpact = new Vector3(normal.x, 0, normal.y);
                }

                dirAfterImpact = dirAfterImpact.normalized * item.BallSpeedState.GetVelocity(SpeedState.Kick);
            }

            if (item is PlayerItem player)
            {
                if (player.OnImpactBouncer != null) player.OnImpactBouncer();
            }

            bouncer.Bounce();
        }

        // Bounciness scales the final vector after any bouncer changes, and the impact is logged
        // at the new position.
        item.ItemController.SetTheoreticalVelocity(dirAfterImpact * item.ItemController.bounciness, false);
        item.BallImpactDetection.impactHistory.AddImpact(item.transform.position, dirAfterImpact, ImpactHistory.BallImpactType.Wall);

        // A player leaving a flipper is put into Roll.
        if (wall.gameObject.CompareTag("Flipper"))
        {
            PlayerItem player = item as PlayerItem;
            if (player != null)
            {
                Debug.Log("FLIPIDYDFLIP");
                player.playerController.IsStanding();
                Debug.Log("ROOLLL " + player);
                player.StateManager.ChangeState(PlayerState.Roll);
            }
        }
    }

    /// <summary>
    /// Resolves a contact between two items in a fixed order: impact callbacks and the kick
    /// exemption, then the effects event, then the ball modifier hooks. Unless either item ignores
    /// collisions, it then does the rewind, separation, new velocities, speed states and standing
    /// effects. It returns early when neither item rolls, the centres coincide, the rewind has no
    /// solution or is too long, or a bypass sphere cast misses item2.
    /// </summary>
    private void OnCollision(ComponentManager item1, ComponentManager item2, bool shouldSpawnFx = true, bool bypass = false)
    {
        if (!(item1.IsRolling() || item2.IsRolling()))
            return;

        //Checks
        PlayerItem player2 = item2 as PlayerItem;
        if (player2 != null)
        {
            if (player2.OnImpact != null) player2.OnImpact();
        
            PlayerKick playerKick = player2.GetPlayerKick();
            // When item1 is the ball this player is currently kicking and it is not invincible,
            // the contact is dropped before any effects or movement.
            if (item1 == playerKick.currentBallHit && playerKick.IsKicking() && !item1.IsInvincible())
            { 
                return;
            }
        }
        PlayerItem player1 = item1 as PlayerItem;
        if (player1 != null)
        {
            if (player1.OnImpact != null) player1.OnImpact();
            
            PlayerKick playerKick = player1.GetPlayerKick();
            if (item2 == playerKick.currentBallHit && playerKick.IsKicking() && !item2.IsInvincible()) 
            { 
                return;
            }
        }

        //Fx
        if(item2.IsInvincible())
        {
            byte itemId = item2.Id;
            bool isPlayer = item2 is PlayerItem;
            levelManager.Sender.InvincibleImpact(itemId, isPlayer);
        }
        else
        {
            float impactForce = 0;
            if (item1.IsRolling()) 
                impactForce += item1.ItemController.GetCurrentVelocity().magnitude;
            if (item2.IsRolling())
                impactForce += item2.ItemController.GetCurrentVelocity().magnitude;
            impactForce = SingletonMB<GameType>.Instance.gamePhysicData.GetCollisionWithBallScaled(impactForce);
            byte item1ID = item1.Id;
            bool isPlayer = item1 is PlayerItem;
            levelManager.Sender.BallCollisionEvent(item1ID, isPlayer,impactForce);
        }

        //Ball modifier
        BallItem ball1 = item1 as BallItem;
        // A ball that is not being kicked fires its player hook when the other item is a player,
        // and its plain impact hook otherwise. The ball-to-ball hook fires either way. These hooks
        // fire even for items that ignore collisions, because that check comes after them.
        if (ball1 != null)
        {
            if (!item1.IsGettingKicked())
            {
                PlayerItem pItem = item2 as PlayerItem;
                if (pItem != null)
                {
                    ball1.BallModifierController.InvokeOnImpactWithPlayer(pItem);
                }
                else
                {
                    ball1.BallModifierController.InvokeOnImpact();
                }
            }
            ball1.BallModifierController.InvokeOnImpactWithBall(item2);
        }
        BallItem ball2 = item2 as BallItem;
        if (ball2 != null)
        {
            if (!item2.IsGettingKicked())
            {
                if(item1 is PlayerItem pItem)
                {
                    ball2.BallModifierController.InvokeOnImpactWithPlayer(pItem);
                }
                else
                {
                    ball2.BallModifierController.InvokeOnImpact();
                }
            }
            ball2.BallModifierController.InvokeOnImpactWithBall(item1);
        }

        //Do nothing if ball ignore collision
        if (item1.ItemController.shouldIgnoreCollision || item2.ItemController.shouldIgnoreCollision)
            return;

        //Find collider layer (Kick / Collider)
        int impactType = BallImpactDetection.ComputeImpact(item1, item2, out var standingItem, out var otherStandingItem);

        // Calcul movement
        Vector2 speed1 = new Vector2(item1.ItemController.GetCurrentVelocity().x,
                                                        item1.ItemController.GetCurrentVelocity().z);
        Vector2 speed2 = new Vector2(item2.ItemController.GetCurrentVelocity().x,
                                                        item2.ItemController.GetCurrentVelocity().z);


        Vector2 position1 = new Vector2(item1.transform.position.x, item1.transform.position.z);
        Vector2 position2 = new Vector2(item2.transform.position.x, item2.transform.position.z);

        // Coincident centres give no centre line and a zero sqrMagnitude below, so nothing is
        // moved.
        if (position1.Equals(position2))
        {
            return;
        }


        // Get position of the two balls in 2D
        float x1 = position1.x;
        float y1 = position1.y;
        float x1Speed = speed1.x;
        float y1Speed = speed1.y;

        // Get position of the two balls in 2D
        float x2 = position2.x;
        float y2 = position2.y;
        float x2Speed = speed2.x;
        float y2Speed = speed2.y;

        // Get radius sum
        float sR = item1.BallSize.Radius + item2.BallSize.Radius;

        // If colliding while rolling, find back exact collision point by solving polynomial equation 
        // (see https://gamedev.stackexchange.com/questions/54610/how-to-calculate-delay-before-two-balls-collide-from-ball-positions-speeds/305870#305870
        float minusRootOfDiscriminant;
        float t;
        // With both items rolling, the overlap is undone by finding t where |d - v t| = sR, with d
        // = position1 - position2 and v = speed1 - speed2. That gives |v|² t² - 2 d·v t + |d|² -
        // sR² = 0, and the larger root is how long ago contact began. Example with sR 1: position1
        // (0.8,0), position2 at the origin, speed1 (-2,0) and speed2 zero give roots 0.1 and -0.9.
        // So t is 0.1, and position1 rewinds to (1,0), exactly touching.
        if (item1.IsRolling() && item2.IsRolling())
        {
            minusRootOfDiscriminant = -Mathf.Sqrt(Mathf.Pow(-2 * x1 * x1Speed + 2 * x1 * x2Speed - 2 * y1 * y1Speed + 2 * y1 * y2Speed + 2 * x1Speed * x2 + 2 * y1Speed * y2 - 2 * x2 * x2Speed - 2 * y2 * y2Speed, 2) - 4 * (x1Speed * x1Speed - 2 * x1Speed * x2Speed + y1Speed * y1Speed - 2 * y1Speed * y2Speed + x2Speed * x2Speed + y2Speed * y2Speed) * (x1 * x1 - 2 * x1 * x2 + y1 * y1 - 2 * y1 * y2 + x2 * x2 + y2 * y2 - sR * sR));

            float tp1 = (-minusRootOfDiscriminant + 2 * x1 * x1Speed - 2 * x1 * x2Speed + 2 * y1 * y1Speed - 2 * y1 * y2Speed - 2 * x1Speed * x2 - 2 * y1Speed * y2 + 2 * x2 * x2Speed + 2 * y2 * y2Speed) / (2 * (x1Speed * x1Speed - 2 * x1Speed * x2Speed + y1Speed * y1Speed - 2 * y1Speed * y2Speed + x2Speed * x2Speed + y2Speed * y2Speed));
            float tp2 = (minusRootOfDiscriminant + 2 * x1 * x1Speed - 2 * x1 * x2Speed + 2 * y1 * y1Speed - 2 * y1 * y2Speed - 2 * x1Speed * x2 - 2 * y1Speed * y2 + 2 * x2 * x2Speed + 2 * y2 * y2Speed) / (2 * (x1Speed * x1Speed - 2 * x1Speed * x2Speed + y1Speed * y1Speed - 2 * y1Speed * y2Speed + x2Speed * x2Speed + y2Speed * y2Speed));

            // A negative discriminant, or equal velocities giving 0/0, yields NaN, and the contact
            // is skipped.
            if (float.IsNaN(tp1) || float.IsNaN(tp2))
                return;

            t = Mathf.Max(tp1, tp2);

            // Rewinds longer than three times TimeData.TickRate are rejected.
            if (t > (TimeData.TickRate * 3))
                return;

            position1 = position1 - speed1 * t;
            position2 = position2 - speed2 * t;
        }
        else
        {
            // With an item standing still, current positions are used without rewinding.
            position1 = new Vector2(item1.transform.position.x, item1.transform.position.z);
            position2 = new Vector2(item2.transform.position.x, item2.transform.position.z);
        }

        // Reflect direction on impact point
        Vector2 _item1item2 = position1 - position2;
        Vector2 relativeSpeed1 = speed1 - speed2;

        // Two-dimensional elastic collision: each speed loses twice the other item's mass share
        // times its relative speed projected on the centre line. Example with equal masses, speed1
        // (-2,0), speed2 zero and centres (1,0) apart: elasticSpeed1 becomes zero and
        // elasticSpeed2 becomes (-2,0), so the speeds swap.
        Vector2 elasticSpeed1 = speed1 - (2 * (item2.ItemController.mass /
                                      (item2.ItemController.mass + item1.ItemController.mass)) *
                                     (Vector2.Dot(relativeSpeed1, _item1item2) / _item1item2.sqrMagnitude)) *
                         _item1item2;

        Vector2 _item2Item1 = position2 - position1;
        Vector2 relativeSpeed2 = speed2 - speed1;

        Vector2 elasticSpeed2 = speed2 - (2 * (item1.ItemController.mass /
                                      (item2.ItemController.mass + item1.ItemController.mass)) *
                                     (Vector2.Dot(relativeSpeed2, _item2Item1) / _item2Item1.sqrMagnitude)) *
                         _item2Item1;

        Vector2 itemCollisionPoint1 = position1 + _item2Item1.normalized * item1.BallSize.Radius;
        Vector2 itemCollisionPoint2 = position2 + _item1item2.normalized * item2.BallSize.Radius;

        // The contact point is the midpoint between each item's surface point facing the other.
        // Each item is then placed its radius plus radiusOffset away from it along the centre
        // line.
        Vector2 collisionPoint = (itemCollisionPoint1 + itemCollisionPoint2) / 2;

        Vector2 newPositionItem1 = collisionPoint + _item1item2.normalized * (item1.BallSize.Radius + item1.ItemController.radiusOffset);
        Vector2 newPositionItem2 = collisionPoint - _item1item2.normalized * (item2.BallSize.Radius + item2.ItemController.radiusOffset);

        // Special case for collision with two balls when standing (bypass is to detect when the collision calling this method is the push or the collison.. to see when you are pushing a standing ball)
        if (bypass)
        {
            // Casts a sphere of item1's radius from one radius ahead along its velocity, over a
            // distance of one radius, on the ball layer. The contact is resolved only if item2 is
            // among the hits.
            RaycastHit[] hits = Physics.SphereCastAll(item1.transform.position + item1.ItemController.GetCurrentVelocity().normalized * item1.BallSize.Radius, item1.BallSize.Radius ,item1.ItemController.GetCurrentVelocity(),item1.BallSize.Radius,SingletonMB<GameType>.Instance.gameGeneralData.ballLayer);
            bool hitted = false;
            for (int i = 0; i < hits.Length; i++)
            {
                if(hits[i].collider != null && hits[i].collider.GetComponentInParent<ItemController>().gameObject == item2.gameObject)
                {
                    hitted = true;
                }
            }

            if (!hitted)
            {
                return;
            }
        }

        item1.transform.position = new Vector3(newPositionItem1.x, item1.transform.position.y, newPositionItem1.y);
        item2.transform.position = new Vector3(newPositionItem2.x, item2.transform.position.y, newPositionItem2.y);

        // Fx
        if (shouldSpawnFx)
        {
            byte item1ID = item1.Id;
            bool isPlayer = item1 is PlayerItem;
            // The event height is item1's radius. The angle runs from the up axis to the
            // item1-to-item2 line and is unsigned, so it lies between 0 and 180 degrees.
            Vector3 pos = new Vector3(collisionPoint.x, item1.BallSize.Radius, collisionPoint.y);
            float angle = Vector2.Angle(Vector2.up, _item2Item1);
            levelManager.Sender.ImpactEvent(item1ID, isPlayer, pos, angle);
        }

        // Translation
        Vector3 newVelocity1 = new Vector3(speed1.x, 0, speed1.y);
        Vector3 newVelocity2 = new Vector3(speed2.x, 0, speed2.y);


        // Case where one of the two items is standing
        if (!item1.IsRolling() && item2.IsRolling())
        {
            // Against a standing item1, both items get elastic speeds if item1 should be stunned.
            // Otherwise item2 rebounds off the centre line at unchanged speed when its elastic
            // speed would be slower than its current one. Failing that, item2 takes its elastic
            // speed times item1's standingBallKickForce, clamped to the game's min and max
            // standing kick force. Item1 keeps its own velocity.
            if (item1.ItemController.shouldBeStun)
            {
                newVelocity1 = new Vector3(elasticSpeed1.x, 0, elasticSpeed1.y);
                newVelocity2 = new Vector3(elasticSpeed2.x, 0, elasticSpeed2.y);
            }
            else
            if (newVelocity2.magnitude > elasticSpeed2.magnitude)
            {
                Vector3 incomingVelocity = new Vector3(speed2.x, 0, speed2.y);
                Vector3 centreLine = new Vector3(_item1item2.x, 0, _item1item2.y);
                newVelocity2 = Vector3.Reflect(incomingVelocity, centreLine.normalized);
            }
            else
            {
                Vector3 standingKickVelocity2 = new Vector3(elasticSpeed2.x, 0, elasticSpeed2.y) * item1.ItemController.standingBallKickForce;

                if(standingKickVelocity2.magnitude < SingletonMB<GameType>.Instance.gamePhysicData.minStandingKickForce)
                    standingKickVelocity2 = standingKickVelocity2.normalized * SingletonMB<GameType>.Instance.gamePhysicData.minStandingKickForce;
                else if (standingKickVelocity2.magnitude > SingletonMB<GameType>.Instance.gamePhysicData.maxStandingKickForce)
                    standingKickVelocity2 = standingKickVelocity2.normalized * SingletonMB<GameType>.Instance.gamePhysicData.maxStandingKickForce;
                
                newVelocity2 = standingKickVelocity2;
            }
        }
        else if (!item2.IsRolling() && item1.IsRolling())
        {
            // Mirror of the case above, with the roles of the two items swapped.
            if (item2.ItemController.shouldBeStun)
            {
                newVelocity1 = new Vector3(elasticSpeed1.x, 0, elasticSpeed1.y);
                newVelocity2 = new Vector3(elasticSpeed2.x, 0, elasticSpeed2.y);
            }
            else
            if (newVelocity1.magnitude > elasticSpeed1.magnitude)
            {
                Vector3 incomingVelocity = new Vector3(speed1.x, 0, speed1.y);
                Vector3 centreLine = new Vector3(_item2Item1.x, 0, _item2Item1.y);

                newVelocity1 = Vector3.Reflect(incomingVelocity, centreLine.normalized);
            }
            else
            {
                Vector3 standingKickVelocity1 = new Vector3(elasticSpeed1.x, 0, elasticSpeed1.y) * item2.ItemController.standingBallKickForce;

                if(standingKickVelocity1.magnitude < SingletonMB<GameType>.Instance.gamePhysicData.minStandingKickForce)
                    standingKickVelocity1 = standingKickVelocity1.normalized * SingletonMB<GameType>.Instance.gamePhysicData.minStandingKickForce;
                else if (standingKickVelocity1.magnitude > SingletonMB<GameType>.Instance.gamePhysicData.maxStandingKickForce)
                    standingKickVelocity1 = standingKickVelocity1.normalized * SingletonMB<GameType>.Instance.gamePhysicData.maxStandingKickForce;
                
                newVelocity1 = standingKickVelocity1;
            }
        }
        else // General case
        {
            newVelocity1 = new Vector3(elasticSpeed1.x, 0, elasticSpeed1.y);
            newVelocity2 = new Vector3(elasticSpeed2.x, 0, elasticSpeed2.y);
        }
        
        // Compute final priority
        int totalPriority = item2.BallSpeedState.priority + item1.BallSpeedState.priority;
        
        // Each item's priority comes from its new speed. When the two sum above the pair's current
        // total, the larger one drops by one. For example, current priorities 1 and 2 with new
        // priorities 3 and 1 become 2 and 1. Equal new priorities are left as they are.
        int priority1ToApply = BallSpeedState.GetPriorityAccordingToSpeed(newVelocity1.magnitude);
        int priority2ToApply = BallSpeedState.GetPriorityAccordingToSpeed(newVelocity2.magnitude);
        
        // If priorityToApply is > to total priority, reduce this priority
        if (priority2ToApply + priority1ToApply > totalPriority) {
            if (priority2ToApply > priority1ToApply) {
                priority2ToApply--;
            } else if (priority2ToApply < priority1ToApply){
                priority1ToApply--;
            } else {
                // If both hit with same priority nothing happen
            }
        }

        SpeedState speedState1 = BallSpeedState.GetSpeedStateAccordingToPriority(priority1ToApply);
        SpeedState speedState2 = BallSpeedState.GetSpeedStateAccordingToPriority(priority2ToApply);

        // Apply speedstate from collision
        item1.BallSpeedState.ChangeState(speedState1);
        item2.BallSpeedState.ChangeState(speedState2);

        // Stop get kicked if get ball
        if (item1.IsGettingKicked() && impactType != 0) item1.ItemController.StopGettingKicked();
        // A nonzero impact type from ComputeImpact ends the kicked state of either item.
        if (item2.IsGettingKicked() && impactType != 0) item2.ItemController.StopGettingKicked();

        // Forward position
        if (newVelocity1 != new Vector3(speed1.x, 0, speed1.y))
        {
            // Only changed velocities are forwarded. A player that is standing up and not stunned
            // stores the new velocity as its direction after standing, instead of moving now. The
            // impact is logged either way.
            PlayerItem playerItem = item1 as PlayerItem;
            if (playerItem != null && playerItem.GetPlayerController().IsStandingUp && !item1.ItemController.shouldBeStun)
            {
                playerItem.GetPlayerController().standUpAfterImpactDir = newVelocity1;
            }
            else
            {
                item1.ItemController.SetTheoreticalVelocity(newVelocity1, true);
            }
            item1.BallImpactDetection.impactHistory.AddImpact(item1.transform.position, newVelocity1, ImpactHistory.BallImpactType.Ball);
        }

        if (newVelocity2 != new Vector3(speed2.x, 0, speed2.y))
        {
            PlayerItem playerItem = item2 as PlayerItem;
            if (playerItem != null && playerItem.playerController.IsStandingUp && !item2.ItemController.shouldBeStun)
            {
                playerItem.GetPlayerController().standUpAfterImpactDir = newVelocity2;
            }
            else
            {
                item2.ItemController.SetTheoreticalVelocity(newVelocity2, true);
            }
            item2.BallImpactDetection.impactHistory.AddImpact(item2.transform.position, newVelocity2, ImpactHistory.BallImpactType.Ball);
        }

        // Camera punch
        Vector3 dir = new Vector3(_item1item2.x, 0, _item1item2.y);
        // Uses the speed states set by ChangeState above. dir points from item2 to item1.
        int speedState = Mathf.Max((int)item1.BallSpeedState.GetSpeedState(), (int)item2.BallSpeedState.GetSpeedState());
        Property_ImpactPunch.Fire(new ImpactPunchParams(dir, speedState));

        // Standing Mode
        if (standingItem != null)
        {
            // standingItem and otherStandingItem come from ComputeImpact. A standing player not in
            // IntermediateState or Kill is marked to stand up when stunned. It also passes its
            // modifiers to the other item when that item is a ball that is not stunned and can
            // take them. Another player is notified of the stun whatever the state.
            PlayerItem playerItem = standingItem as PlayerItem;
            if (playerItem != null)
            {
                if (!playerItem.IsState(PlayerState.IntermediateState) && !playerItem.IsState(PlayerState.Kill))
                {
                    if (standingItem.BallSpeedState.CompareSpeedState(SpeedState.Stun))
                    {
                        playerItem.playerController.shouldStandUp = true;
                    }

                    // Only give ball modifier to standing item if he's hitting another ball
                    if (!otherStandingItem.BallSpeedState.CompareSpeedState(SpeedState.Stun))
                    {
                        //Give modifier to standingItem
                        BallItem ballItem = otherStandingItem as BallItem;
                        if (ballItem != null && ballItem.BallModifierController.canTakeModifier)
                        {
                            ballItem.BallModifierController.AddModifier(playerItem.GetPlayerModifierManager().GetModifiersToAddToBall(), playerItem);
                        }
                    }
                }

                PlayerItem otherPlayer = otherStandingItem as PlayerItem;
                if (otherPlayer != null) playerItem.GetPlayerModifierManager().InvokeOnStunPlayer(otherPlayer);
            }
            
            // Runs for any standing item, player or not.
            standingItem.ItemController.InvokeOnImpactWithBall(otherStandingItem);
        }

        // Both results are applied last, each paired with the other item, after positions,
        // velocities, speed states and standing effects are set.
        item1.ItemController.ApplyResult(newVelocity1, speedState1, item2);
        item2.ItemController.ApplyResult(newVelocity2, speedState2, item1);
    }


    protected override void Shutdown()
    {
        // Clears both events when the singleton shuts down.
        Property_AddPunch.Clear();
        Property_ImpactPunch.Clear();
    }
}
