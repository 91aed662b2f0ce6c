using DralaLio.Config.Settings;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Settings shared by every mode: player and team setups, ball pools, kill shake, layers.
/// </summary>
[CreateAssetMenu(fileName = "GameGeneralData", menuName = "DralaLio/Game/GameGeneralData")]
public class GameGeneralData : ScriptableObject
{
    /// <summary>
    /// Indexed by player id.
    /// </summary>
    [Header("Players")]
    public PlayerSetupData[] playerSetupDatas = new PlayerSetupData[]
    {
        new PlayerSetupData(),
        new PlayerSetupData(),
        new PlayerSetupData(),
        new PlayerSetupData(),
    };

    /// <summary>
    /// The playing teams: entry 0 is team 1, entry 1 is team 2.
    /// </summary>
    public TeamSetupData[] teamSetupDatas = new TeamSetupData[0];

    public bool respawnWithTube;

    [Header("Kill shake")]
    public float shakeOnKillDuration = 0.3f;
    public float shakeOnKillAmplitude = 1f;
    public float shakeOnKillFrequency = 20f;

    [Header("Balls")]
    public GameObject[] pools = new GameObject[0];
    public AssetReferenceGameObject[] ballPools = new AssetReferenceGameObject[0];

    [Header("Layers")]
    public LayerMask ballLayer;
    public LayerMask invisibleWallLayer;
}
