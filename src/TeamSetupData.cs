using UnityEngine;

/// <summary>
/// One playing team. Players of a team share this asset (compared by reference).
/// </summary>
[CreateAssetMenu(fileName = "TeamSetupData", menuName = "DralaLio/Game/TeamSetupData")]
public class TeamSetupData : ScriptableObject
{
    public byte teamId;
}
