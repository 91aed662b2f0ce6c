/*
 * Idol rule set. Once spawning completes, it places the idol prop at the level's ball spawn point
 * and configures it with the asset's four tuning values. The other hooks do nothing.
 */
using DralaLio.Props;
using UnityEngine;

namespace DralaLio.SpecialRules
{
    [CreateAssetMenu(fileName = "IdolSpecialRulesData", menuName = "DralaLio/Game/IdolSpecialRules_Data")]
    public class IdolSpecialRules : SpecialRulesData
    {
        public float timeBetweenPoint;
        public float playerSpeedWhenPicked;
        public float idolSpeed;
        public float timeToPickUp;
        LevelData levelData;
        IdolServer idol;

        public override void OnStart()
        {

        }

        public override void OnTick()
        {
            
        }

        public override void OnPlayerActivated()
        {
            
        }

        public override void OnEnd()
        {
            
        }

        public override void OnTimeOut()
        {
            
        }

        public override void OnTimeOutExtraTime()
        {
            
        }

        public override void OnSpawnCompleted()
        {
#pragma warning disable CS0618 // Le type ou le membre est obsolète
            levelData = SingletonMB<LevelDataHolder>.Instance.GetLevelData();
            idol = IdolServer.Spawn(SingletonMB<GameDataLoader>.Instance.idolServer.GetComponent<IdolServer>(), levelData.ballSpawnPoint, Quaternion.identity);
            // The idol receives the four inspector floats as copies at spawn time.
            idol.SetUp(timeBetweenPoint, playerSpeedWhenPicked, idolSpeed, timeToPickUp);
#pragma warning restore CS0618 // Le type ou le membre est obsolète
        }
    }
}
