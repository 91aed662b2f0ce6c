/*
 * Server logic for a hole that swallows balls and players and can act as a timed goal. A trigger
 * entry calls StartDrop, which stores a FallInfo. Each Tick moves the object along distanceCurve
 * and heightCurve toward the hole over dropTime. ProcessBall then logs the impact, hands ball
 * items to sequencerDelegate, raises OnBallDetected and deactivates the object. While goal mode is
 * on, the same Tick counts down goalLifespan, sends a blink 1.6 seconds before the end and then
 * switches the goal off. Visual changes reach clients through the level's Sender.
 */
using System.Collections.Generic;
using DG.Tweening;
using DralaLio;
using DralaLio.BallComponent;
using DralaLio.Props;
using UnityEngine;

public class Hole : MonoBehaviour
{
    public byte Id;
    public bool isBlackHole;
    public bool isBlocked;
    public bool isGoal;
    public bool isTrap;


    public TrapDoor trapDoor;

    bool canBeGoal = true;
    public Collider myCollider;
    public Collider mySpace;

    public float dropTime;
    public AnimationCurve heightCurve;
    public AnimationCurve distanceCurve;

    public Team assignedTeam;

    public bool alwaysGiveToAssignedTeam;

    public bool shouldTriggerEvent;
    public GameObject eventInidicator;
    public Transform holeHighlight;

    public GameObject holeBlocker;

    public SequencerDelegate sequencerDelegate;

    public bool IsAnimatingFall => BallsFallInfos.Count > 0;

    private float delayDeactivateGoal;
    private float delayBlinkGoal;
    private LevelManagerServer levelManager;
    private HolesManager holesManager;
    private MultiplayerModeData gameModeData;

    public event GameEvent OnBallDetected;

    public event HoleActiveEvent OnHoleAvtivated;

    public class FallInfo
    {
        public Vector3 StartPos;
        public Vector3 Dir3d;
        public float StartedSince;
    }

    /// <summary>
    /// Active drops, keyed by the falling object. An entry lives from StartDrop until AnimateFall
    /// finishes or discards it. Reset drops all entries without processing them.
    /// </summary>
    private Dictionary<ComponentManager, FallInfo> BallsFallInfos =
        new Dictionary<ComponentManager, FallInfo>();

    /// <summary>
    /// Reused buffer of keys to delete after enumeration, since a Dictionary cannot be changed
    /// while it is being iterated.
    /// </summary>
    List<ComponentManager> toRemove = new List<ComponentManager>();

    public delegate void GameEvent(ComponentManager ball, Hole hole);
    public delegate void HoleActiveEvent(bool isActive);
    public delegate void SequencerDelegate(BallItem ball);

    public void Start()
    {
        levelManager = SingletonMB<LevelManagerServer>.Instance;
        holesManager = levelManager.HolesManager;
        gameModeData = SingletonMB<GameType>.Instance.gameModeData;

        holesManager.AddHole(this);
    }

    public void Tick()
    {
        AnimateFall();
        DelayDeactivateGoal();
    }

    public void Reset()
    {
        BallsFallInfos.Clear();
    }

    public bool HasBallFallingInside() => BallsFallInfos.Count > 0;

    public bool IsInside(Vector3 point)
    {
        // Collider.ClosestPoint returns the point itself when it lies inside or on the collider,
        // so equality means the point is within mySpace.
        return mySpace.ClosestPoint(point) == point;
    }

    public bool isGoalBlocked()
    {
        return isBlocked || !isGoal;
    }

    public bool CanBeActivated()
    {
        return !shouldTriggerEvent && !isBlackHole && !isBlocked;
    }

    public bool ActiveTrapHole()
    {
        return isTrap && !trapDoor.closed;
    }

    public bool CanActivateGoal()
    {
        return !isBlackHole && !isBlocked && !isGoal && !isTrap;
    }

    public void ToggleRandomEvent(bool active)
    {
        shouldTriggerEvent = active;

        eventInidicator.SetActive(active);
        holeHighlight.gameObject.SetActive(active);

        // Showing plays a 0.3 second grow from zero on both objects. Hiding only deactivates them.
        if (active)
        {
            eventInidicator.transform.DOScale(1, 0.3f).From(0, true);
            holeHighlight.DOScale(1, 0.3f).From(0, true);
        }
    }

    //--------------------GOAL-------------------
    public void ToogleGoal(bool value, bool visualOnly = true)
    {
        isGoal = value;

        GoalHighlight(value);
        // Goal and blocker are inverse: turning the goal on hides the blocker, and turning it off
        // shows it again.
        BlockHole(!value);
        ShowFlag(value);

        if (isGoal)
        {
            delayDeactivateGoal = gameModeData.goalLifespan;
            // With goalLifespan 10 the blink comes after 8.4 seconds. A lifespan of 1.6 or less
            // never blinks.
            delayBlinkGoal = delayDeactivateGoal - 1.6f;
        }
        else
        {
            canBeGoal = false;
        }

        OnHoleAvtivated?.Invoke(value);
    }

    public void GoalHighlight(bool show)
    {
        levelManager.Sender.Hole_GoalHighlight(Id, show);
    }

    public void BlockHole(bool show)
    {
        holeBlocker.SetActive(show);
        levelManager.Sender.Hole_BlockHole(Id, show);
    }

    private void ShowFlag(bool show)
    {
        levelManager.Sender.Hole_ShowFlag(Id, show);
    }

    private void BlinkHole(byte blinkCount)
    {
        levelManager.Sender.Hole_BlinkHole(Id, blinkCount);
    }

    // ReSharper disable Unity.PerformanceAnalysis
    private void DelayDeactivateGoal()
    {
        // ToogleGoal(false) clears isGoal, so expiry happens once.
        if (!isGoal) return;
        if (delayDeactivateGoal <= 0) return;

        delayDeactivateGoal -= TimeData.TickRate;

        if (delayDeactivateGoal <= 0)
        {
            ToogleGoal(false);
        }

        if (delayBlinkGoal > 0)
        {
            delayBlinkGoal -= TimeData.TickRate;
            if (delayBlinkGoal <= 0)
            {
                delayBlinkGoal = 0;
                BlinkHole(16);
            }
        }
    }

    //------------------------------------------------------------------------------

    public void Remove()
    {
        holesManager.RemoveHole(this);
        gameObject.SetActive(false);
    }

    private void InvokeOnBallDetected(ComponentManager ball)
    {
        OnBallDetected?.Invoke(ball, this);
    }

    public void StartDrop(ComponentManager ball)
    {
        var startPos = ball.transform.position;
        var dir = transform.position - startPos;
        // The direction is flattened, so distanceCurve moves the object horizontally toward the
        // hole centre while heightCurve alone sets its height. The indexer replaces any existing
        // entry.
        dir.y = 0;

        BallsFallInfos[ball] = new FallInfo
        {
            StartPos = startPos,
            Dir3d = dir,
            StartedSince = 0,
        };

        ball.Fall();
    }

    private void AnimateFall()
    {
        if (BallsFallInfos.Count == 0) return;

        foreach (var kvPair in BallsFallInfos)
        {
            var ball = kvPair.Key;
            var fallInfo = kvPair.Value;

            // An object deactivated elsewhere mid-drop is forgotten without being processed.
            if (!ball.gameObject.activeSelf)
            {
                toRemove.Add(ball);
                continue;
            }

            // Position is set before StartedSince advances, so the first tick uses progress 0.
            // With dropTime 1 and a tick of 0.25, progress runs 0 to 1 over five ticks, and
            // StartedSince then reaches 1.25 and ends the drop.
            var progress = fallInfo.StartedSince / dropTime;
            var distance = distanceCurve.Evaluate(progress);
            var height = heightCurve.Evaluate(progress);

            var pos = fallInfo.StartPos + fallInfo.Dir3d * distance;
            pos.y += height;

            ball.transform.position = pos;


            fallInfo.StartedSince += TimeData.TickRate;


            if (fallInfo.StartedSince > dropTime)
            {
                ProcessBall(ball);
                toRemove.Add(ball);

                // Scoring needs an event hole that is also a goal and always gives to its team.
                // The animation plays if either event or goal is set.
                var scored = shouldTriggerEvent && isGoal && alwaysGiveToAssignedTeam;
                var animate = shouldTriggerEvent || isGoal;

                levelManager.Sender.Hole_AnimateFall(Id, scored, animate);
            }
        }

        foreach (var ball in toRemove)
        {
            BallsFallInfos.Remove(ball);
        }

        toRemove.Clear();
    }

    void ProcessBall(ComponentManager ball)
    {
        ball.BallImpactDetection.impactHistory.AddImpact(transform.position, Vector3.zero,
            ImpactHistory.BallImpactType.Hole);

        if (sequencerDelegate != null)
        {
            if (ball is BallItem ballItem)
            {
                sequencerDelegate(ballItem);
            }
        }

        // Listeners run before the object is deactivated.
        InvokeOnBallDetected(ball);
        ball.gameObject.SetActive(false);
    }

    [ContextMenu("Process All Ball")]
    public void DestroyAllBall()
    {
        // Every ball is copied first, then processed at once with no drop animation, wherever it
        // is.
        List<BallItem> ballsToDesactivate = new List<BallItem>();

        foreach (var pair in SingletonMB<LevelManagerServer>.Instance.Balls)
        {
            ballsToDesactivate.Add(pair.Value);
        }

        for (int i = ballsToDesactivate.Count - 1; i >= 0; i--)
        {
            ProcessBall(ballsToDesactivate[i]);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        var ball = other.gameObject.GetComponentInParent<ComponentManager>();

        if (ball == null)
            return;

        // Every non-player starts a drop. A player starts one only when not dead. An object
        // already falling here is not restarted.
        if (!(ball is PlayerItem player) || !player.IsState(PlayerState.Dead))
        {
            if (!BallsFallInfos.ContainsKey(ball))
                StartDrop(ball);
        }
    }
}
