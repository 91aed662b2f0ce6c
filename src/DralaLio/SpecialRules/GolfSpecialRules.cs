/*
 * Golf rule set that lights goal holes over time. OnInit reads the maximum number of active goals
 * from the level, caps the hole manager with it and converts the goal lifespan to milliseconds.
 * OnStart subscribes to every hole's activation event and enables the tick. Each tick, AssignGoal
 * decides from elapsed time and activeCount whether to light a random hole. The hole events keep
 * activeCount current. The tick also counts down a rainbow ball timer and re-arms it once no
 * special ball remains.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaLio.SpecialRules
{
    [CreateAssetMenu(fileName = "GolfSpecialRulesData", menuName = "DralaLio/Game/GolfSpecialRules_Data")]
    public class GolfSpecialRules : SpecialRulesData
    {
        HolesManager holesManager;
        TimeData timeData;

        int maxActive;
        int activeCount;

        uint goalLifespanMs;
        uint lastActivationTimeMs;

        bool assignNewGoal;
        bool startAssignGoal;

        public PreSpawnBallType specialPoolType;

        [SerializeField] float timeUntilRainbowBall;
        [SerializeField] bool canSpawnRainbowBall;

        public float minfirstTimeUntilRainbowBall;
        public float maxfirstTimeUntilRainbowBall;
        public float minTimeUntilRainbowBall;
        public float maxTimeUntilRainbowBall;

        public override void OnInit(SpecialRulesManager specialRulesManager, LevelManagerServer levelManager)
        {
            base.OnInit(specialRulesManager, levelManager);

            holesManager = levelManager.HolesManager;
            timeData = levelManager.TimeData;
            maxActive = SingletonMB<LevelDataHolder>.Instance.GetLevelData().maxActiveGoals;
            holesManager.maxActiveHoles = maxActive;
            activeCount = 0;
            // Seconds are converted to milliseconds and truncated, so a lifespan of 12.5 gives
            // 12500.
            goalLifespanMs = (uint)(levelManager.GameModeData.goalLifespan * 1000f);
            startAssignGoal = false;
            timeUntilRainbowBall = Random.Range(minfirstTimeUntilRainbowBall, maxfirstTimeUntilRainbowBall);
            canSpawnRainbowBall = true;
        }

        public override void OnStart()
        {
            lastActivationTimeMs = timeData.TimeMs;
            // Starting with the flag set makes the first tick light a hole at once.
            // startAssignGoal keeps OnTick idle until this point.
            assignNewGoal = true;
            foreach (KeyValuePair<byte, Hole> hole in holesManager.Holes)
            {
                hole.Value.OnHoleAvtivated += OnHoleAvtivated;
            }
            startAssignGoal = true;
        }

        public override void OnSpawnCompleted()
        {

        }

        public override void OnTick()
        {
            if (startAssignGoal)
            {
                AssignGoal();
                // The rainbow ball timer is counted down here, but nothing spawns the ball when it runs out.
                timeUntilRainbowBall -= TimeData.TickRate;
                // The timer re-arms from the later min/max range only when the flag is off and the
                // pool holds no special balls. The first delay comes from the separate first-time
                // range set in OnInit.
                if (!canSpawnRainbowBall && SingletonMB<PoolManager>.Instance.specialBalls.Count <= 0)
                {
                    canSpawnRainbowBall = true;
                    timeUntilRainbowBall = Random.Range(minTimeUntilRainbowBall, maxTimeUntilRainbowBall);
                }
            }
        }

        public void RequestSpawnRainbowBall()
        {
            SingletonMB<PoolManager>.Instance.RequestSpawnFromPool(specialPoolType);
            SingletonMB<LevelManagerServer>.Instance.Sender.LedPanel_RainbowBall();
        }

        public override void OnEnd()
        {
            canSpawnRainbowBall = false;
        }

        public override void OnPlayerActivated()
        {

        }

        public override void OnTimeOut()
        {

        }

        public override void OnTimeOutExtraTime()
        {

        }

        void AssignGoal()
        {
            // With fewer than maxActive holes lit, half the lifespan since the last activation is
            // enough; otherwise the full lifespan is needed. For example, with 20000 ms and
            // maxActive 2, one lit hole brings a new one after 10000 ms, and two lit holes after
            // 20000 ms. The halving is integer division.
            if (activeCount < maxActive && timeData.TimeMs - lastActivationTimeMs > goalLifespanMs / 2)
            {
                assignNewGoal = true;
            }
            if (timeData.TimeMs - lastActivationTimeMs > goalLifespanMs)
            {
                assignNewGoal = true;
            }
            if (assignNewGoal)
            {
                // A failed activation leaves the flag set and the timestamp unchanged, so the
                // activation is retried on every tick.
                assignNewGoal = !ActivateRandomHole();
                if (!assignNewGoal)
                {
                    lastActivationTimeMs = timeData.TimeMs;
                }
            }
        }

        void OnHoleAvtivated(bool isActive)
        {
            if (isActive)
            {
                activeCount++;
            }
            else
            {
                activeCount--;
            }
        }

        bool ActivateRandomHole()
        {
            return holesManager.ActivateRandomHole();
        }
    }
}
