/*
 * While the player is strong rolling, steers the ball's velocity toward the move input by rotating
 * it about the vertical axis each tick, keeping its speed unchanged.
 */
using MoreMountains.Tools;
using UnityEngine;

namespace DralaLio.PlayerComponents
{
    public class PlayerBallRollControl : CharacterAbility
    {
        [SerializeField] private float controlStrength;
        private PlayerItem playerComponentManager;
        private Vector2 _movement;
        
        public override void Initialization()
        {
            playerComponentManager = GetComponent<PlayerItem>();
            base.Initialization();
        }
        protected override void HandleInput()
        {
            _movement = thisTickInput.Move;
        }
        
        public void SetInput(Vector2 input) =>_movement = input;

        public override void ProcessAbility()
        {
            if (!playerComponentManager.IsState(PlayerState.StrongRolling))
                return;
            
            if (_movement == Vector2.zero)
                return;
            

            var movement = new Vector3(_movement.x, 0, _movement.y);
            var ballSpeed = playerComponentManager.ItemController.GetCurrentVelocity();
            // The Y part of the cross product sets the turn: velocity +x with input +z gives 1,
            // and the negated angle, controlStrength * TickRate degrees, turns the velocity toward
            // +z; input along or against the velocity gives 0.
            var yRotation = -Vector3.Cross(movement, ballSpeed.normalized).y * controlStrength * TimeData.TickRate;

            var newBallSpeed = Quaternion.Euler(0, yRotation, 0) * ballSpeed;
            
            playerComponentManager.ItemController.SetTheoreticalVelocity(newBallSpeed);
            
            
        }
    }
}
