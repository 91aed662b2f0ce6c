/*
 * Ball entity that a pool spawns and initialises with an id, then drives each tick by calling its
 * controller, impact detection, speed state and modifier controller in turn. It registers with
 * PoolManager in Init and unregisters whenever it is disabled. It broadcasts modifier-list changes
 * to clients through Property_UpdateModel and packs its transform, velocity, speed state and owner
 * into a BallItemState.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaLio.BallComponent
{
    public class BallItem : ComponentManager
    {
        public BallController BallController;
        public BallModifierController BallModifierController;
        public BallPool pool;
        private PoolManager poolManager;
        public BallOwner BallOwner { get; private set; }


        private BallSpawnerTag _ballSpawnerTag;

        public int value = 1;

        public PropertyEvent<List<BallModifierType>> Property_UpdateModel = new PropertyEvent<List<BallModifierType>>();
        /// <summary>
        /// Sends the list with this ball's Id, so Init must set Id before the event fires.
        /// </summary>
        private void OnProperty_UpdateModel(List<BallModifierType> BallModifiers) {SingletonMB<LevelManagerServer>.Instance.Sender.Ball_Property_UpdateModel(Id, BallModifiers);}

        protected override void Awake()
        {
            base.Awake();
            poolManager = SingletonMB<PoolManager>.Instance;
            BallOwner = GetComponent<BallOwner>();
            
            Property_UpdateModel.AddEvent(OnProperty_UpdateModel, this, false);

        }
        
        public void Init(byte id, BallPool ballPool)
        {
            Id = id;
            pool = ballPool;
            // Must run before Reset, because Reset calls SetBackToNeutral, which relies on the
            // modifier list and ball reference that Init creates.
            BallModifierController.Init(this);
            poolManager.BallAdded(this);
            Reset(true);
        }

        public override void Reset(bool shiel = true)
        {
            base.Reset(shiel);
            BallModifierController.SetBackToNeutral();
            SpawnerTag.Reset();
        }

        public void Tick()
        {
            // The modifier controller runs last so it sees the speed state as updated this tick.
            BallController.Tick();
            BallImpactDetection.Tick();            
            BallSpeedState.Tick();
            BallModifierController.Tick();
        }

        private void OnDisable()
        {
            // Also runs when ApplyResult deactivates a killed ball.
            poolManager.BallRemoved(this);
        }
        
        public void Despawn()
        {
            pool.Despawn(gameObject, 0f);
        }

        public void DespawnWithDelay()
        {
            DisableColliders();
            pool.StartDespawnWithDelay(gameObject, 0.01f);
        }

        public override bool IsRolling()
        {
            // Always true, so BallRollingEffect rotates every ball model.
            return true;
        }

        public override bool IsInvincible()
        {
            // A losing ball in ComputeImpact therefore always receives the winner's credit.
            return false;
        }

        public override bool IsGettingKicked() { return gettingKicked; }

        public BallSpawnerTag SpawnerTag
        {
            get
            {
                if (_ballSpawnerTag == null)
                {
                    _ballSpawnerTag = GetComponent<BallSpawnerTag>();
                }
                return _ballSpawnerTag;
            }
            set
            {
                _ballSpawnerTag = value;
            }
        }

        public BallItemState GetState()
        {
            var state = new BallItemState();

            var currPos = transform.position;
            // Rotation comes from the visual model that BallRollingEffect turns, not from the root
            // transform.
            var currRotation = model.transform.rotation.eulerAngles;
            var currScale = transform.localScale;
            var currVelocity = ItemController.GetCurrentVelocity();
            var currSpeedState = BallSpeedState.speedState;

            state.PositionX = currPos.x;
            state.PositionY = currPos.y;
            state.PositionZ = currPos.z;

            state.RotationX = currRotation.x;
            state.RotationY = currRotation.y;
            state.RotationZ = currRotation.z;

            // Only x is sent, so the scale is treated as uniform.
            state.Scale = currScale.x;

            state.VelocityX = currVelocity.x;
            state.VelocityY = currVelocity.y;
            state.VelocityZ = currVelocity.z;

            state.SpeedState = (byte)currSpeedState;

            // 255 marks a ball with no BallOwner component.
            state.Owner = BallOwner != null ? BallOwner.GetOwner().PlayerId : (byte)255;

            return state;
        }
    }
}
