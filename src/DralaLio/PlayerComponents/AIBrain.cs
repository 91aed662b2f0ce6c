/*
 * Provides a base MonoBehaviour for AI players: Initialize must be called first, since it caches
 * the controller and that controller's player, subscribes the virtual handlers to the player's
 * state machine and events, and then passes the difficulty data on. Every virtual member here has
 * an empty body, so subclasses supply the behaviour by overriding Tick, Reset and the handlers.
 */
using UnityEngine;

namespace DralaLio.PlayerComponents
{
    public class AIBrain : MonoBehaviour
    {
        public AIController aiController;
        protected PlayerItem player;

        public virtual void Initialize(AIController aiController, AIDifficultyData aIDifficultyData)
        {
            this.aiController = aiController;
            // player is read from the controller just assigned, and the subscriptions below
            // dereference it, so the controller must already hold a player.
            player = this.aiController.player;
            player.StateManager.GetStateMachine().OnStateChange += OnStateChange;
            player.OnImpact += OnImpact;
            player.OnRespawn += OnRespawn;
            player.OnActivateMovement += OnActivateMovement;
            // Runs after the subscriptions, so an override of InitializeDifficulty can rely on
            // aiController and player being set.
            this.InitializeDifficulty(aIDifficultyData);
        }

        public virtual void InitializeDifficulty(AIDifficultyData aIDifficultyData)
        {

        }

        public virtual void Tick(bool small = false)
        {

        }

        public virtual void Reset()
        {

        }


        protected virtual void OnImpact()
        {
            
        }

        protected virtual void OnActivateMovement()
        {
            
        }

        protected virtual void OnRespawn()
        {
            
        }

        public virtual void OnBallRemoved()
        {
            
        }

        public virtual void OnBallScored()
        {
            
        }

        

		protected virtual void OnStateChange()
		{
			// previousState holds the result of CurrentState, the result of PreviousState is not
			// used, and every listed case breaks without action.
			PlayerState previousState = player.CurrentState();
			player.PreviousState();
			switch(previousState)
			{
				case PlayerState.Spawned:
					break;
				case PlayerState.Hold:
					break;
				case PlayerState.Chase:
					break;
				case PlayerState.Release:
					break;
				case PlayerState.Respawn:
					break;
                case PlayerState.Start:
					break;
				case PlayerState.Kickoff:
					break;
				case PlayerState.Gameplay:
					break;
				case PlayerState.Wait:
					break;
			}
		}
    }
}
