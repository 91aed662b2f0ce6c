namespace DralaLio.Config.Settings
{
    /// <summary>
    /// A player's input settings, made per player by PlayerMatch; the game reads none of them yet.
    /// </summary>
    public class PlayerInput
    {
        private readonly byte playerId;

        public PlayerInput(byte playerId)
        {
            this.playerId = playerId;
        }
    }
}
