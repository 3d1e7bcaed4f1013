/*
 * Declares the battle calls a remote side can invoke on the client; every member carries
 * [RemoteMethod] and returns void, so no call hands a result back. Battle state arrives either as
 * a DeltaWorld (startBattleMode, recoveryBattle, nextStep) or as a whole WorldSnapshot, and each
 * action arrives as one typed object per call.
 */
#region usings

using System.Collections.Generic;
using SharedTypes;
using BattleClientProtocol;
using Network.Core;

#endregion

namespace ZalsaRio.UnityClient
{	
    [RemoteClass]
	[LCallsProfiler(false)]
    public interface IBattleClient
    {
        [RemoteMethod]
        void newRound(int roundNum);

        [RemoteMethod]
        void battleFinish(BattleResult battleResult);

        [RemoteMethod]
        void changedParams(ChangedStackParams prms);

        [RemoteMethod]
        void setHotSpellCount(uint itemId, uint count);

        [RemoteMethod]
        void battleNotStarted();

        [RemoteMethod]
        void notifyPostponementStep(uint unitId);

        [RemoteMethod]
        void setUnitNewRpgParams(DeltaUnitRpgParams data);

        [RemoteMethod]
        void setScrollsUsageInfo(List<SpellbookDescription.ScrollUsageInfo> list);

        [RemoteMethod]
        void setSpellCooldown(CooldownsData spellCooldown);

        [RemoteMethod]
        void startBattleMode(DeltaWorld delta, float ping);

        /// <summary>
        /// Takes the same delta and ping as startBattleMode, plus commonBtlTime, a third float.
        /// </summary>
        [RemoteMethod]
        void recoveryBattle(DeltaWorld delta, float ping, float commonBtlTime);

        [RemoteMethod]
        void pingRequest();

        /// <summary>
        /// isRestoredBattle is the only flag here; the same InitBattleData type is used either way.
        /// </summary>
        [RemoteMethod]
        void initBattle(InitBattleData initBattleData, bool isRestoredBattle);
        
        [RemoteMethod]
        void setWorldSnapshot(WorldSnapshot worldSnapshot);

        [RemoteMethod]
        void actionMove(ActionMove actionMove);

        [RemoteMethod]
        void nextStep(DeltaWorld delta);

        // -------------------------------------
        // Start battle part
        // -------------------------------------
        [RemoteMethod]
        void synchroStartBattleTime(float time, float ping);

        // -------------------------------------
        // Actions part
        // -------------------------------------
        [RemoteMethod]
        void actionMovedAttack(ActionMovedAttack action);

        /// <summary>
        /// actionMovedAttack above and this member take separate types, ActionMovedAttack and
        /// ActionNotmovedAttack, rather than one attack type with a flag.
        /// </summary>
        [RemoteMethod]
        void actionNotmovedAttack(ActionNotmovedAttack action);

        [RemoteMethod]
        void actionUseSpell(ActionUseSpell action);

        [RemoteMethod]
        void actionUseFriendSpell(ActionUseFriendSpell action);

        [RemoteMethod]
        void onEndTurnTime();

        [RemoteMethod]
        void resetTutorialMode(TurnInfo turnInfo);

        [RemoteMethod]
        void setNewPredictionMode(bool newValue);

        [RemoteMethod]
        void onEndAnimation();

        /// <summary>
        /// Identifies the turn by a uint stackId, while notifyPostponementStep takes a uint unitId.
        /// </summary>
        [RemoteMethod]
        void skipTurn(uint stackId);

    }// interface IBattleClient

} // namespace ZalsaRio.UnityClient
