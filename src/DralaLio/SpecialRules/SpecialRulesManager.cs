/*
 * Singleton that holds the current game mode's rule assets and forwards game events to them.
 * CallOnInit builds the list from the mode's configured rules and initialises each asset.
 * OnMMEvent then maps each listened event type to the matching hook on every asset, in list order.
 * The tick is not event-driven and must be called from outside. It also offers coroutine helpers,
 * because rule assets cannot run coroutines themselves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;
using System;
using DralaLio;

namespace DralaLio.SpecialRules
{
    public class SpecialRulesManager : SingletonMB<SpecialRulesManager>, MMEventListener<DralaLioEvent>
    {
        public LevelManagerServer levelManager;
        public List<SpecialRulesData> datas;

        public delegate void BallEvent();
        public BallEvent onBallExploded;

        public void CallOnInit(LevelManagerServer levelManager)
        {
            this.levelManager = levelManager;

            datas = new List<SpecialRulesData>();
            List<ScriptableObject> specialRules = levelManager.GameModeData.specialRules;
            for (int i = 0; i < specialRules.Count; i++)
            {
                // Each entry is cast directly, so a ScriptableObject that is not a
                // SpecialRulesData throws InvalidCastException. Null entries pass the cast and
                // fail at OnInit.
                datas.Add((SpecialRulesData)specialRules[i]);
            }

            // Assets are initialised only after the whole list is built, so an OnInit can already
            // find the other rules through GetDataFromType.
            for (int i = 0; i < datas.Count; i++)
            {
                datas[i].OnInit(this, levelManager);
            }
        }

        public void CallOnStart()
        {
            for (int i = 0; i < datas.Count; i++)
            {
                datas[i].OnStart();
            }
        }

        public void CallOnPlayerActiated()
        {
            for (int i = 0; i < datas.Count; i++)
            {
                datas[i].OnPlayerActivated();
            }
        }

        public void CallOnSpawnCompleted()
        {
            for (int i = 0; i < datas.Count; i++)
            {
                datas[i].OnSpawnCompleted();
            }
        }

        public void CallOnTimeOut()
        {
            for (int i = 0; i < datas.Count; i++)
            {
                datas[i].OnTimeOut();
            }
        }

        public void CallOnTimeOutExtraTime()
        {
            for (int i = 0; i < datas.Count; i++)
            {
                datas[i].OnTimeOutExtraTime();
            }
        }

        /// <summary>
        /// No event in OnMMEvent maps to this method, so the caller must drive the tick.
        /// </summary>
        public void CallOnTick()
        {
            for (int i = 0; i < datas.Count; i++)
            {
                datas[i].OnTick();
            }
        }

        public void CallOnEnd()
        {
            for (int i = 0; i < datas.Count; i++)
            {
                datas[i].OnEnd();
            }
        }

        public void StartRunMethodEveryXSeconds(Action myMethodName, float delayBetweenRun)
        {
            StartCoroutine(RunMethodEveryXSeconds(myMethodName, delayBetweenRun));
        }
        IEnumerator RunMethodEveryXSeconds(Action myMethodName, float delayBetweenRun)
        {
            // The first run comes after one full delay. The loop ends only when the coroutine is
            // stopped or this GameObject is deactivated or destroyed.
            while (true)
            {
                yield return new WaitForSeconds(delayBetweenRun);
                myMethodName();
            }
        }
        public void StartRunMethodInXSeconds(Action myMethodName, float delayBetweenRun)
        {
            StartCoroutine(RunMethodInXSeconds(myMethodName, delayBetweenRun));
        }
        IEnumerator RunMethodInXSeconds(Action myMethodName, float delayBetweenRun)
        {
            yield return new WaitForSeconds(delayBetweenRun);
            myMethodName();
        }
        public Coroutine StartSpecialCoroutine(IEnumerator myCoroutine)
        {
            // The returned handle can be passed to StopCoroutine to end a rule's loop.
            return StartCoroutine(myCoroutine);
        }

        public SpecialRulesData GetDataFromType(Type type)
        {
            for (int i = 0; i < datas.Count; i++)
            {
                // The type comparison is exact, so a subclass instance does not match its base
                // type. The first match wins, and null is returned when none matches.
                if (datas[i].GetType().Equals(type))
                {
                    return datas[i];
                }
            }
            return null;
        }

        public virtual void OnMMEvent(DralaLioEvent dralaLioEvent)
        {
            switch (dralaLioEvent.EventType)
            {
                case DralaLioEventTypes.LevelEnd:
                    CallOnEnd();
                    break;

                case DralaLioEventTypes.ReidStart:
                    CallOnStart();
                    break;

                case DralaLioEventTypes.ReidActivated:
                    CallOnPlayerActiated();
                    break;

                case DralaLioEventTypes.OnBasePhaseEnded:
                    CallOnTimeOut();
                    break;

                case DralaLioEventTypes.GameEndAnnouncementStart:
                    CallOnTimeOutExtraTime();
                    break;

                case DralaLioEventTypes.BallExplode:
                    if (dralaLioEvent.EventType == DralaLioEventTypes.BallExplode)
                    {
                        if (onBallExploded != null)
                        {
                            onBallExploded();
                        }
                    }
                    break;
                case DralaLioEventTypes.ReidSpawn:
                    CallOnSpawnCompleted();
                    break;
            }
        }

        protected virtual void OnEnable()
        {
            // The manager listens only while enabled, so events raised while it is disabled never
            // reach the rules.
            this.MMEventStartListening();
        }

        protected virtual void OnDisable()
        {
            this.MMEventStopListening();
        }
    }
}
