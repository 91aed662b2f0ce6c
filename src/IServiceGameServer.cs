/*
 * Declares the calls the server makes on its clients, grouped by match flow, match events,
 * players, spawn tubes, tutorial, balls and impacts, level objects, and mode rules and props.
 * Every method returns void, so no message gets an answer back through this interface. Arguments
 * are limited to ids, enums, vectors, plain values and collections of these.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Server to client messages: one method per message the server sends. Ids are player, ball or
/// object ids; 255 stands for "none" where a caller says so.
/// </summary>
public interface IServiceGameServer
{
    // Match flow
    void ServerIsReady(string sceneName, PlayerMatchInfo[] players);
    void UpdateState(GameState state);
    /// <summary>
    /// This overload also takes a player id; the form above names no player.
    /// </summary>
    void UpdateState(byte playerId, GameState state);
    void UpdateTieBreaker(bool isTieBreaker, List<IPlayerMatch> players);
    void UpdateScore(Dictionary<byte, int> scores, UpdateScoreEventType type);
    void TeamSetupData(Dictionary<byte, byte> playerIdToTeamId);
    void PlayPlayerSpawnFx(Vector3 position);
    void SpawnPlayer(byte playerId, Vector3 position);
    void ShowVoteEvent(int[] modeIds);
    /// <summary>
    /// Keys are mode ids, and each list holds the byte ids of the players counted under that mode.
    /// </summary>
    void UpdateVote(Dictionary<int, List<byte>> votesByMode);
    void NextModeVote(int modeId, string sceneName, List<PlayerMatchInfo> players, byte winningVote);
    /// <summary>
    /// Mirrors TimeSyncRequest in IServiceGameServerListener, which carries the same player id and
    /// client time; this reply adds the server time next to them.
    /// </summary>
    void TimeSyncResponse(byte playerId, uint clientTimeMs, uint serverTimeMs);
    void SendGameState(GameSnapshot snapshot);
    /// <summary>
    /// Unlike the overload above, this one takes a player id and a GameSnapshotDelta rather than a
    /// whole GameSnapshot.
    /// </summary>
    void SendGameState(byte playerId, GameSnapshotDelta delta);

    // Match events
    void DralaLioEvent_ResetRound();
    void DralaLioEvent_PlayerEndGameDisable();
    void DralaLioEvent_LeadingPlayer(byte playerId);
    /// <summary>
    /// An array, so more than one winner can be named at once.
    /// </summary>
    void DralaLioEvent_ShowWinnerScreen(byte[] winners);
    void DralaLioEvent_PlayerDie(byte playerId, byte killerId);
    void DralaLioEvent_ScoreCalculated();
    /// <summary>
    /// AddScore carries the player's total, while DisplayAddScore below carries a single score
    /// amount.
    /// </summary>
    void DralaLioEvent_AddScore(byte playerId, int totalScore);
    void DralaLioEvent_DisplayAddScore(byte playerId, int score);

    // Players
    void PlayerActionType(byte playerId, PlayerActionType type);
    void ActionEventData(byte playerId, EventDataType type);
    void PlayerKillEvent(byte sourceId, Vector3 position);
    void PlayerGettingKicked(byte playerId);
    void TakeImpactEvent(byte playerId);
    void KickShootEvent(Vector3 position);
    void InterKickEvent(byte playerId, Vector3 midPoint);
    /// <summary>
    /// The type comes before the player id here and in RemoveModifier, but after it in
    /// PlayerModifierCanvas_ModifierMessage, so check the argument order when calling or changing
    /// either.
    /// </summary>
    void DralaLioModifierEvent_AddModifier(ModifierDataType type, byte playerId);
    void DralaLioModifierEvent_RemoveModifier(ModifierDataType type, byte playerId);
    void PlayerModifierCanvas_ModifierMessage(byte playerId, ModifierDataType type, bool added);

    // Spawn tubes
    void SpawnerBallSpawn(byte spawnerId, PreSpawnBallType type, byte ownerId);
    void SpawnerPlayerSpawn(byte spawnerId, byte playerId);

    // Tutorial
    void ValidateTutoKick(byte playerId);
    void ValidateTutoRoll(byte playerId);
    void StartTutoFight();

    // Balls and impacts
    void Ball_Property_UpdateModel(byte ballId, List<BallModifierType> modifiers);
    /// <summary>
    /// Here and in the calls below that take isPlayer, the flag tells whether id names a player or
    /// a ball.
    /// </summary>
    void StopGettingKickedEvent(byte id, bool isPlayer);
    void WallCollisionEvent(byte id, bool isPlayer, float force);
    void BallCollisionEvent(byte id, bool isPlayer, float force);
    void InvincibleImpact(byte id, bool isPlayer);
    void ImpactEvent(byte id, bool isPlayer, Vector3 position, float angle);
    void TimerExploseBall_Explosion(byte id, Vector3 position);
    void TimerExploseBall_Blink(byte id);
    void TimerExploseBall_Start(byte id);
    void DodgeBall_UpdateImpact(byte ballId, Team team);
    void SpikeBall_Retract(byte ballId);

    // Level objects
    void ButtonController_UpdateState(byte id, bool pressed);
    void Hole_GoalHighlight(byte holeId, bool show);
    void Hole_BlockHole(byte holeId, bool show);
    void Hole_ShowFlag(byte holeId, bool show);
    /// <summary>
    /// The blink count is a byte, so it can be at most 255.
    /// </summary>
    void Hole_BlinkHole(byte holeId, byte blinkCount);
    void Hole_AnimateFall(byte holeId, bool scored, bool animate);
    void TrapDoor_UpdateState(byte id, bool closed);
    void Tile_StartFalling(byte tileId);
    void Tile_Fell(byte tileId);
    void LedPanelImpact(byte ledGroupId, Vector3 position);
    void LedPanel_RainbowBall();
    void LedPanel_ExtraTime();
    void LedPanel_GoldenGoal();

    // Mode rules and props
    void HotPotato_StartNewStrikeTimer(float seconds);
    /// <summary>
    /// The strike timer length is given in seconds, as a float.
    /// </summary>
    void HotPotato_StrikeAndDelayDeath(byte playerId);
    void HotPotato_ShowGhost(byte playerId);
    void HotPotato_HideGhost();
    void HotPotato_HandleToClosestPlayer(Vector3 from, byte playerId);
    void HotPotato_AddModifier(byte playerId);
    void HotPotato_RemoveModifier(byte playerId);
    void Idol_Picked_Up(byte playerId);
    void Idol_Droped(byte playerId);
    void Sumo_PlayPlayerFallFx(Vector3 position);
}
