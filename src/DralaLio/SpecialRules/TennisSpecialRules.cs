/*
 * Decides how a tennis match ends when time runs out. After falling balls settle, a tie starts a
 * golden goal, a one-point gap starts extra time until a score changes, and a wider gap ends the
 * game. When the extra-time timer expires, the pending coroutines are stopped and the same tie
 * check runs after the ball is despawned. A golden goal spawns a golden ball, respawns one
 * whenever none is left, and ends at the next score change. hasCalledGoldenGoal stops the
 * extra-time timeout from cutting a golden goal short.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaLio.SpecialRules
{
    [CreateAssetMenu(fileName = "TennisSpecialRulesData", menuName = "DralaLio/Game/TennisSpecialRules_Data")]

    public class TennisSpecialRules : SpecialRulesData
    {
        HolesManager holesManager;

        public RandomRulePresentation extraTimeText;
        public RandomRulePresentation goldenGoalText;

        /// <summary>
        /// Reset in OnInit so a new match can use extra time again.
        /// </summary>
        public bool hasCalledGoldenGoal = false;

        public override void OnInit(SpecialRulesManager specialRulesManager, LevelManagerServer levelManager)
        {
            base.OnInit(specialRulesManager, levelManager);

            hasCalledGoldenGoal = false;

            holesManager = levelManager.HolesManager;
        }

        public override void OnStart()
        {
        }

        public override void OnSpawnCompleted()
        { }

        public override void OnTick()
        {

        }

        public override void OnEnd()
        {
        }

        public override void OnPlayerActivated()
        {

        }

        public override void OnTimeOut()
        {
            // A ScriptableObject cannot run coroutines, so the manager runs them.
            specialRulesManager.StartSpecialCoroutine(WaitForLastBallsToDisapearOnTimeOut());
        }

        private IEnumerator WaitForLastBallsToDisapearOnTimeOut()
        {
            // The decision waits until no ball is still falling into a hole, so late points are
            // counted.
            while (holesManager.IsBallFallingInAnyHole())
            {
                yield return null;
            }

            // Only the first two teams set the gap. Example: 5 to 4 gives extra time, while 5 to 3
            // zeroes the ball's value and ends the game.
            var scores = levelManager.GetTeamScores();

            if (IsScoreTie())
            {
                SingletonMB<PoolManager>.Instance.StopAllCoroutine();
                StartGoldenGoal();
            }
            else if (Mathf.Abs(scores[0] - scores[1]) <= 1)
            {
                SendExtraTime();

                specialRulesManager.StartSpecialCoroutine(WaitForExtraTime());
            }
            else
            {
                SetBallValueToZero();
                levelManager.GameEnd();
            }

        }

        public override void OnTimeOutExtraTime()
        {
            // Only extra time ends here: a golden goal, once called, runs to its goal.
            if (hasCalledGoldenGoal)
                return;

            // Stops every manager coroutine, including a WaitForExtraTime that is still waiting,
            // before the final check.
            specialRulesManager.StopAllCoroutines();

            specialRulesManager.StartSpecialCoroutine(WaitForLastBallsToDisapear());
        }

        private IEnumerator WaitForExtraTime()
        {
            var scores = levelManager.GetTeamScores();

            // The loop exits on the first change to either score. A tie then means the trailing
            // team equalized, for example 5 to 4 becoming 5 to 5, which starts a golden goal;
            // otherwise the leader scored and the game ends.
            while (scores[0] == levelManager.GetTeamScores()[0] && scores[1] == levelManager.GetTeamScores()[1])
            {
                yield return null;
            }

            if (IsScoreTie())
            {
                SingletonMB<PoolManager>.Instance.StopAllCoroutine();
                yield return specialRulesManager.StartCoroutine(GoldenGoalCoroutine());
            }
            else
            {
                levelManager.GameEnd();
            }
        }

        private IEnumerator WaitForLastBallsToDisapear()
        {
            while (holesManager.IsBallFallingInAnyHole())
            {
                yield return null;
            }

            DespawnBall();

            if (IsScoreTie())
            {
                yield return specialRulesManager.StartCoroutine(GoldenGoalCoroutine());
            }
            else
            {
                levelManager.GameEnd();
            }
        }

        private void StartGoldenGoal()
        {
            DespawnBall();
            specialRulesManager.StartCoroutine(GoldenGoalCoroutine());
        }

        private IEnumerator GoldenGoalCoroutine()
        {
            // Set before the first wait, so an extra-time timeout during the delay already leaves
            // the golden goal running.
            hasCalledGoldenGoal = true;

            yield return new WaitForSeconds(0.3f);

            SendGoldenGoal();

            SpawnGoldenBall();

            yield return new WaitForSeconds(1f);

            // The baseline is taken after the one-second pause, so a score during that pause does
            // not end the match.
            var scores = levelManager.GetTeamScores();

            while (scores[0] == levelManager.GetTeamScores()[0] && scores[1] == levelManager.GetTeamScores()[1])
            {
                // Whenever the level has no ball left, a new golden ball is requested.
                if (levelManager.Balls.Count <= 0)
                {
                    SpawnGoldenBall();
                }

                yield return null;
            }

            yield return null;
            levelManager.GameEnd();
        }


        /// <summary>
        /// Only the first ball in the level's dictionary is despawned.
        /// </summary>
        public void DespawnBall()
        {
            if (levelManager.Balls.Count > 0)
            {
                var firstBall = levelManager.Balls.Values.FirstOrDefault();
                if (firstBall != null)
                {
                    firstBall.Despawn();
                }
            }
        }

        public void SetBallValueToZero()
        {
            if (levelManager.Balls.Count > 0)
            {
                var firstBall = levelManager.Balls.Values.FirstOrDefault();
                if (firstBall != null)
                {
                    firstBall.value = 0;
                }
            }
        }

        /// <summary>
        /// Needs every team's score to be exactly equal: scores of 3 and 3 tie, while 3, 3 and 2 do
        /// not.
        /// </summary>
        private bool IsScoreTie()
        {
            var scores = levelManager.GetTeamScores();

            float firstScore = scores[0];

            for (int i = 0; i < scores.Count; i++)
            {
                if (firstScore != scores[i])
                {
                    return false;
                }
            }

            return true;
        }

        //LED PANEL
        public void SendExtraTime()
        {
            levelManager.Sender.LedPanel_ExtraTime();
        }

        public void SendGoldenGoal()
        {
            levelManager.Sender.LedPanel_GoldenGoal();
        }

        private void SpawnGoldenBall()
        {
            // The golden ball is requested from the pool rather than created here.
            SingletonMB<PoolManager>.Instance.RequestSpawnFromPool(PreSpawnBallType.PreSpawnGolden);
        }

    }
}
