using System;

namespace DralaLio.Config.Settings
{
    /// <summary>
    /// A player slot's settings. Shared by the matches of the game: the team assigned for a match
    /// is written here.
    /// </summary>
    [Serializable]
    public class PlayerSetupData
    {
        public TeamSetupData teamSetupData;

        public bool aimAssist;

        public ColorPalette colorPalette = new ColorPalette();
    }
}
