/*
 * Turns every message the server sends into one Send call whose name comes from nameof and whose
 * arguments follow the method's parameters in order. ServerSenderOffline writes that call to the
 * log, and ServerSenderOnline passes it to ServerGS.Instance.Send, which logs it the same way and
 * raises Delivered. Because the message name is the method name, renaming a method changes the
 * message name. The two overloads of UpdateState share one name, as do the two of SendGameState,
 * and only their arguments tell them apart. The args array holds the caller's own lists and
 * dictionaries, not copies, and boxes each value-type argument.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every IServiceGameServer message as a call to Send with the message name and its arguments, in
/// order. Subclasses decide where a message goes.
/// </summary>
public abstract class ServerSender : IServiceGameServer
{
    /// <summary>
    /// The params array is empty, not null, for messages that take no arguments such as
    /// DralaLioEvent_ResetRound; an argument's position in it is the only thing that identifies it.
    /// </summary>
    protected abstract void Send(string message, params object[] args);

    /// <summary>
    /// sceneName and the players array are two separate elements of args; the array is not spread
    /// out.
    /// </summary>
    public void ServerIsReady(string sceneName, PlayerMatchInfo[] players) => Send(nameof(ServerIsReady), sceneName, players);
    /// <summary>
    /// This overload sends args of length one and the next sends args of length two with the player
    /// id first, so a reader can tell them apart by count.
    /// </summary>
    public void UpdateState(GameState state) => Send(nameof(UpdateState), state);
    public void UpdateState(byte playerId, GameState state) => Send(nameof(UpdateState), playerId, state);
    public void UpdateTieBreaker(bool isTieBreaker, List<IPlayerMatch> players) => Send(nameof(UpdateTieBreaker), isTieBreaker, players);
    public void UpdateScore(Dictionary<byte, int> scores, UpdateScoreEventType type) => Send(nameof(UpdateScore), scores, type);
    public void TeamSetupData(Dictionary<byte, byte> playerIdToTeamId) => Send(nameof(TeamSetupData), playerIdToTeamId);
    public void PlayPlayerSpawnFx(Vector3 position) => Send(nameof(PlayPlayerSpawnFx), position);
    public void SpawnPlayer(byte playerId, Vector3 position) => Send(nameof(SpawnPlayer), playerId, position);
    /// <summary>
    /// An int[] cannot convert to object[], so modeIds is passed as a single argument rather than
    /// spread into args; the offline log shows it as one list such as [0,2,1].
    /// </summary>
    public void ShowVoteEvent(int[] modeIds) => Send(nameof(ShowVoteEvent), modeIds);
    /// <summary>
    /// Each mode id maps to a list of player ids; the offline log nests them, e.g. {1:[0,2],
    /// 3:[1]}.
    /// </summary>
    public void UpdateVote(Dictionary<int, List<byte>> votesByMode) => Send(nameof(UpdateVote), votesByMode);
    public void NextModeVote(int modeId, string sceneName, List<PlayerMatchInfo> players, byte winningVote) => Send(nameof(NextModeVote), modeId, sceneName, players, winningVote);
    /// <summary>
    /// Both times are uint milliseconds, the unit TimeData.TimeMs uses.
    /// </summary>
    public void TimeSyncResponse(byte playerId, uint clientTimeMs, uint serverTimeMs) => Send(nameof(TimeSyncResponse), playerId, clientTimeMs, serverTimeMs);
    /// <summary>
    /// The full snapshot takes one argument; the delta overload puts a player id first, as
    /// UpdateState does.
    /// </summary>
    public void SendGameState(GameSnapshot snapshot) => Send(nameof(SendGameState), snapshot);
    public void SendGameState(byte playerId, GameSnapshotDelta delta) => Send(nameof(SendGameState), playerId, delta);
    public void DralaLioEvent_ResetRound() => Send(nameof(DralaLioEvent_ResetRound));
    public void DralaLioEvent_PlayerEndGameDisable() => Send(nameof(DralaLioEvent_PlayerEndGameDisable));
    public void DralaLioEvent_LeadingPlayer(byte playerId) => Send(nameof(DralaLioEvent_LeadingPlayer), playerId);
    /// <summary>
    /// Like modeIds, the byte[] of winners stays a single argument, because value-type arrays do
    /// not convert to object[].
    /// </summary>
    public void DralaLioEvent_ShowWinnerScreen(byte[] winners) => Send(nameof(DralaLioEvent_ShowWinnerScreen), winners);
    public void DralaLioEvent_PlayerDie(byte playerId, byte killerId) => Send(nameof(DralaLioEvent_PlayerDie), playerId, killerId);
    public void DralaLioEvent_ScoreCalculated() => Send(nameof(DralaLioEvent_ScoreCalculated));
    public void DralaLioEvent_AddScore(byte playerId, int totalScore) => Send(nameof(DralaLioEvent_AddScore), playerId, totalScore);
    public void DralaLioEvent_DisplayAddScore(byte playerId, int score) => Send(nameof(DralaLioEvent_DisplayAddScore), playerId, score);
    /// <summary>
    /// nameof yields "PlayerActionType" whether the name binds to this method or to the enum type
    /// of its parameter, so the message name is the same either way.
    /// </summary>
    public void PlayerActionType(byte playerId, PlayerActionType type) => Send(nameof(PlayerActionType), playerId, type);
    public void ActionEventData(byte playerId, EventDataType type) => Send(nameof(ActionEventData), playerId, type);
    public void PlayerKillEvent(byte sourceId, Vector3 position) => Send(nameof(PlayerKillEvent), sourceId, position);
    public void PlayerGettingKicked(byte playerId) => Send(nameof(PlayerGettingKicked), playerId);
    public void TakeImpactEvent(byte playerId) => Send(nameof(TakeImpactEvent), playerId);
    public void KickShootEvent(Vector3 position) => Send(nameof(KickShootEvent), position);
    public void InterKickEvent(byte playerId, Vector3 midPoint) => Send(nameof(InterKickEvent), playerId, midPoint);
    /// <summary>
    /// AddModifier and RemoveModifier send the modifier type before the player id, while
    /// PlayerModifierCanvas_ModifierMessage sends the player id first; a receiver reads them by
    /// position, so the orders are not interchangeable.
    /// </summary>
    public void DralaLioModifierEvent_AddModifier(ModifierDataType type, byte playerId) => Send(nameof(DralaLioModifierEvent_AddModifier), type, playerId);
    public void DralaLioModifierEvent_RemoveModifier(ModifierDataType type, byte playerId) => Send(nameof(DralaLioModifierEvent_RemoveModifier), type, playerId);
    public void PlayerModifierCanvas_ModifierMessage(byte playerId, ModifierDataType type, bool added) => Send(nameof(PlayerModifierCanvas_ModifierMessage), playerId, type, added);
    public void SpawnerBallSpawn(byte spawnerId, PreSpawnBallType type, byte ownerId) => Send(nameof(SpawnerBallSpawn), spawnerId, type, ownerId);
    public void SpawnerPlayerSpawn(byte spawnerId, byte playerId) => Send(nameof(SpawnerPlayerSpawn), spawnerId, playerId);
    public void ValidateTutoKick(byte playerId) => Send(nameof(ValidateTutoKick), playerId);
    public void ValidateTutoRoll(byte playerId) => Send(nameof(ValidateTutoRoll), playerId);
    public void StartTutoFight() => Send(nameof(StartTutoFight));
    public void Ball_Property_UpdateModel(byte ballId, List<BallModifierType> modifiers) => Send(nameof(Ball_Property_UpdateModel), ballId, modifiers);
    public void StopGettingKickedEvent(byte id, bool isPlayer) => Send(nameof(StopGettingKickedEvent), id, isPlayer);
    /// <summary>
    /// The force is sent as the float given; only the offline log rounds it to two decimals.
    /// </summary>
    public void WallCollisionEvent(byte id, bool isPlayer, float force) => Send(nameof(WallCollisionEvent), id, isPlayer, force);
    public void BallCollisionEvent(byte id, bool isPlayer, float force) => Send(nameof(BallCollisionEvent), id, isPlayer, force);
    public void InvincibleImpact(byte id, bool isPlayer) => Send(nameof(InvincibleImpact), id, isPlayer);
    public void ImpactEvent(byte id, bool isPlayer, Vector3 position, float angle) => Send(nameof(ImpactEvent), id, isPlayer, position, angle);
    public void TimerExploseBall_Explosion(byte id, Vector3 position) => Send(nameof(TimerExploseBall_Explosion), id, position);
    public void TimerExploseBall_Blink(byte id) => Send(nameof(TimerExploseBall_Blink), id);
    public void TimerExploseBall_Start(byte id) => Send(nameof(TimerExploseBall_Start), id);
    public void DodgeBall_UpdateImpact(byte ballId, Team team) => Send(nameof(DodgeBall_UpdateImpact), ballId, team);
    public void SpikeBall_Retract(byte ballId) => Send(nameof(SpikeBall_Retract), ballId);
    public void ButtonController_UpdateState(byte id, bool pressed) => Send(nameof(ButtonController_UpdateState), id, pressed);
    public void Hole_GoalHighlight(byte holeId, bool show) => Send(nameof(Hole_GoalHighlight), holeId, show);
    public void Hole_BlockHole(byte holeId, bool show) => Send(nameof(Hole_BlockHole), holeId, show);
    public void Hole_ShowFlag(byte holeId, bool show) => Send(nameof(Hole_ShowFlag), holeId, show);
    /// <summary>
    /// blinkCount is a byte, so at most 255 blinks can be asked for.
    /// </summary>
    public void Hole_BlinkHole(byte holeId, byte blinkCount) => Send(nameof(Hole_BlinkHole), holeId, blinkCount);
    public void Hole_AnimateFall(byte holeId, bool scored, bool animate) => Send(nameof(Hole_AnimateFall), holeId, scored, animate);
    public void TrapDoor_UpdateState(byte id, bool closed) => Send(nameof(TrapDoor_UpdateState), id, closed);
    public void Tile_StartFalling(byte tileId) => Send(nameof(Tile_StartFalling), tileId);
    public void Tile_Fell(byte tileId) => Send(nameof(Tile_Fell), tileId);
    public void LedPanelImpact(byte ledGroupId, Vector3 position) => Send(nameof(LedPanelImpact), ledGroupId, position);
    public void LedPanel_RainbowBall() => Send(nameof(LedPanel_RainbowBall));
    public void LedPanel_ExtraTime() => Send(nameof(LedPanel_ExtraTime));
    public void LedPanel_GoldenGoal() => Send(nameof(LedPanel_GoldenGoal));
    /// <summary>
    /// The timer length is sent in seconds as a float, unlike the uint milliseconds of
    /// TimeSyncResponse.
    /// </summary>
    public void HotPotato_StartNewStrikeTimer(float seconds) => Send(nameof(HotPotato_StartNewStrikeTimer), seconds);
    public void HotPotato_StrikeAndDelayDeath(byte playerId) => Send(nameof(HotPotato_StrikeAndDelayDeath), playerId);
    public void HotPotato_ShowGhost(byte playerId) => Send(nameof(HotPotato_ShowGhost), playerId);
    public void HotPotato_HideGhost() => Send(nameof(HotPotato_HideGhost));
    /// <summary>
    /// The start position comes before the player id, the reverse of SpawnPlayer's order.
    /// </summary>
    public void HotPotato_HandleToClosestPlayer(Vector3 from, byte playerId) => Send(nameof(HotPotato_HandleToClosestPlayer), from, playerId);
    public void HotPotato_AddModifier(byte playerId) => Send(nameof(HotPotato_AddModifier), playerId);
    public void HotPotato_RemoveModifier(byte playerId) => Send(nameof(HotPotato_RemoveModifier), playerId);
    public void Idol_Picked_Up(byte playerId) => Send(nameof(Idol_Picked_Up), playerId);
    public void Idol_Droped(byte playerId) => Send(nameof(Idol_Droped), playerId);
    /// <summary>
    /// Only the position is sent, with no player id.
    /// </summary>
    public void Sumo_PlayPlayerFallFx(Vector3 position) => Send(nameof(Sumo_PlayPlayerFallFx), position);
}
