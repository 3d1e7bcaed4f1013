/*
 * Runs client-side checks before castle and raid requests go to the server: renaming, collecting
 * resources, building or upgrading the castle and its structures, starting production, unlocking,
 * attacking and buying cooldown boosters. Each public method reads the current session from
 * GameCore, returns early with a logged error when a check fails, and otherwise calls the castle
 * manager or server location with a callback that reacts to the answer. Upgrades, builds and
 * production write their completion times to local data before the request is sent. Raids and
 * counterattacks run the stamina check first and the army check second, and only then mark the
 * session as waiting for a battle.
 */
using Gui;
using Common.Logger;
using ZalsaRio.UnityClient;
using ZENRAVIA.Server.Location.CastleManager;
using Loot;
using UnityEngine;
using AI;
using ZENRAVIA.Server.Times;
using SharedTypes;

namespace Castle
{
    /// <summary>
    /// These are client-side checks placed before castle server requests. Each one logs a failure
    /// and returns, and server results reach the log through callbacks; a refused castle or
    /// structure upgrade also gets back the completion time set before its request.
    /// </summary>
    public static class CastleHelper
    {
        private static Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(CastleHelper));
        /// <summary>
        /// These six fields hold callbacks that are built on the first call of their method and
        /// reused after that. The reuse holds only because those delegates read nothing but their
        /// own result and fresh session lookups. A delegate that captured a parameter such as
        /// structureId would keep the value from the first call. unlockStructure captures
        /// buyBooster, so it builds a new delegate on every call instead.
        /// </summary>
        private static RICastleManager.onSetCastleNameCallbackFunc _RenameCastleCallback;
        private static RICastleManager.onCollectResourcesCallbackFunc _CollectResourcesCallback;
        private static RICastleManager.onUpgradeCastleCallbackFunc _UpgradeCastleCallback;
        private static RICastleManager.onBuildStructureCallbackFunc _BuildStructureCallback;
        private static RICastleManager.onUpgradeStructureCallbackFunc _UpgradeStructureCallback;
        private static RICastleManager.onStartProductionCallbackFunc _StartProductionCallback;

        #region Structure Operations

        /// <summary>
        /// The structure is looked up in the session's current castle on each call rather than kept
        /// as a reference, so callbacks can find it again from result.uid. Find gives null when no
        /// uid matches, and each caller checks for that before going on.
        /// </summary>
        public static SharedTypes.CastleStructure getStructure(int structureId)
        {
            return GameCore.getSession().playerData.castle.castle.structures.Find(
                structure => structure.uid == structureId);
        }

        #region Castle Name

        public static void renameCastle(string newName)
        {
            try
			{
                var session = GameCore.getSession();
                // The foul-word check runs before the length check, so a name that fails both is
                // reported only as foul.
                if(FoulFilter.Instance.checkString(newName))
				{
                    _Log.Error("Failed to rename castle: new name \"{0}\" contains foul words.", newName);
                    return;
				}
                // Both bounds are inclusive. With a minimum of 3 and a maximum of 16, names of 3
                // and 16 characters pass, while names of 2 or 17 are refused.
                if (newName.Length < session.castleDescription.nameMinLength ||
                    newName.Length > session.castleDescription.nameMaxLength)
				{
                    _Log.Error("Failed to rename castle: new name must be longer than {0} and shorter than {1}.",
                        session.castleDescription.nameMinLength, session.castleDescription.nameMaxLength);
                    return;
				}
    			// Nothing is changed locally before this request, so a refusal needs no rollback
    			// and the callback only logs.
    			session.castleManager.onSetCastleName(newName, _RenameCastleCallback ?? (_RenameCastleCallback = 
    				delegate(SharedTypes.CastleOperationResult result, int status)
    			{
    				if(result.operationState != CastleActionState.Ok)
                    {
                        _Log.Error("Failed to rename castle: castle operation result is {0}.", result.operationState);
                    }
    			}));
			} 
            catch (System.Exception exc) 
            { 
                _Log.Error("CastleHelper.renameCastle(): " + exc.ToString());
			}
        }

        #endregion

        #region Resource Production

        public static void collectResources(int structureId)
        {
            try
			{
                var session = GameCore.getSession();
                // The castle's sentinel id is refused before any structure lookup, since the
                // castle itself cannot produce.
                if (structureId == CastleDescription.FakeCastleStructureId)
				{
                    _Log.Error("Failed to collect resources: castle itself can not produce resources.");
                    return;
				}
                // This lookup goes through the castle's own getStructure rather than the helper
                // above; a null result ends the call the same way.
                SharedTypes.CastleStructure structure = session.playerData.castle.castle.getStructure(structureId);
                if (structure == null)
				{
                    _Log.Error("Failed to collect resources: structure {0} not found.", structureId);
                    return;
				}
                if (!structure.canProduce)
				{
                    _Log.Error("Failed to collect resources in {0}: structure can not produce resources.", structureId);
                    return;
                }
                // Readiness is the last gate. A structure that can produce but whose production
                // has not finished is refused here without a server call.
                if(!structure.isResourcesReady)
				{
                    _Log.Error("Failed to collect resources in {0}: production is not completed yet.", structureId);
                    return;
				}
    			session.castleManager.onCollectResources(structureId,
    				_CollectResourcesCallback ?? (_CollectResourcesCallback = 
    				delegate(SharedTypes.StructureOperationResult result, int status)
    			{
    				// Only a refusal is logged; on success this callback leaves the local
    				// structure untouched.
    				if(result.operationState != CastleActionState.Ok)
                    {
                        _Log.Error("Failed to collect resources in {0}: structure operation result is {1}.", result.uid, result.operationState);
                    }
    			}));
			} 
            catch (System.Exception exc) 
            { 
                _Log.Error("CastleHelper.collectResources(): " + exc.ToString());
			}
        }

        #endregion

        #region Castle/Structure Upgrade

        public static void upgradeStructure(int structureId)
        {
            try
			{
                var session = GameCore.getSession();
				// The castle sentinel id takes the castle upgrade path; every other id is treated
				// as a structure.
				if(structureId == CastleDescription.FakeCastleStructureId)
				{
					if(session.playerData.castle.castle.isUpgrading)
					{
                        _Log.Error("Failed to upgrade castle: castle is upgrading already.");
                        return;
					}
                    // The top level equals upgradesCount. With 5 upgrades, level 4 may still go to
                    // 5, and level 5 is refused.
                    if(session.playerData.castle.castle.upgradeLevel >= session.castleDescription.upgradesCount)
					{
						_Log.Error("Failed to upgrade castle: maximum level reached ({0}).", session.playerData.castle.castle.upgradeLevel);
						return;
					}
                    // The completion time is written to the local castle before the request is
                    // sent. When the server refuses, the callback puts back the server's time.
                    session.playerData.castle.castle.upgradeCompleteTime = TimeManager.getFutureTimeFromMinutes(
                        session.castleDescription.getUpgradeDescription(session.playerData.castle.castle.upgradeLevel + 1).upgradeTime);
    				// The cached callback reads the castle from the session again, so a refused
    				// upgrade writes the server's time to whatever castle the session holds when
    				// the answer arrives.
    				session.castleManager.onUpgradeCastle(_UpgradeCastleCallback ?? (_UpgradeCastleCallback = 
    				delegate(SharedTypes.CastleOperationResult result, int status)
    				{
                        // Every result, Ok included, goes to the Unity console as a warning before
                        // the Ok check.
                        Debug.LogWarning(result.operationState);
    					if(result.operationState != CastleActionState.Ok)
                        {
                            _Log.Error("Failed to upgrade castle: castle operation result is {0}.", result.operationState);
                            GameCore.getSession().playerData.castle.castle.upgradeCompleteTime = result.upgradeCompleteTime;
                        }
    				}));
				}
				else
				{
					// Checks run in a fixed order: existence, an upgrade already running, maximum
					// level, required castle level, then war points. Only the first failure is
					// logged.
					SharedTypes.CastleStructure structure = getStructure(structureId);
					if(structure == null)
					{
						_Log.Error("Failed to upgrade structure: structure {0} not found.", structureId);
						return;
					}
					if(structure.isUpgrading)
					{
						_Log.Error("Failed to upgrade structure {0}: structure is upgrading already.", structureId);
						return;
					}
					StructureDescription structureDesc = structure.getSructureDescription();
					if(structure.upgradeLevel >= structureDesc.upgradesCount)
					{
						_Log.Error("Failed to upgrade structure {0}: maximum level reached ({1}).", structureId, structure.upgradeLevel);
						return;
					}
					// The next level's description drives the remaining checks and the completion
					// time. For example, a structure at level 2 reads the level-3 description.
					StructureUpgradeDescription upgradeDesc = structureDesc.getUpgradeDesc(structure.upgradeLevel + 1);
					// If the next structure level asks for castle level 3 while the castle is at
					// level 2, the request is refused.
					if(upgradeDesc.castleLevel > session.playerData.castle.castle.upgradeLevel)
					{
						_Log.Error("Failed to upgrade structure {0}: castle level {1} required.", structureId, upgradeDesc.castleLevel);
						return;
					}
    				// War points are only compared here; nothing in this method subtracts them.
    				if(session.playerData.description.warPoints < upgradeDesc.upgradeCost_WP)
					{
						_Log.Error("Failed to upgrade structure {0}: {1} war points required.", structureId, upgradeDesc.upgradeCost_WP);
						return;
                    }
                    // This is set locally before either server request, in the same way as the
                    // castle upgrade time. The structure was not upgrading, so when the server
                    // refuses, the callback sets it back to 0.
                    structure.upgradeCompleteTime = TimeManager.getFutureTimeFromMinutes(upgradeDesc.upgradeTime);
					// A structure that is not built yet passes the same checks and uses the same
					// upgrade description. Only the server request differs: build instead of
					// upgrade.
					if(!structure.isBuild)
					{
						session.castleManager.onBuildStructure(structureId, _BuildStructureCallback ?? (_BuildStructureCallback = 
						delegate(SharedTypes.StructureOperationResult result, int status)
						{
                            Debug.LogWarning(result.operationState);
							if(result.operationState != CastleActionState.Ok)
                            {
                                _Log.Error("Failed to upgrade structure {0}: structure operation result is {1}.", result.uid, result.operationState);
                                // The structure is found again from the uid in the result, because
                                // the cached delegate holds no reference to the one this call
                                // started with.
                                SharedTypes.CastleStructure refused = getStructure(result.uid);
                                if(refused != null)
                                {
                                    refused.upgradeCompleteTime = 0;
                                }
                            }
						}));
					}
					else
					{
						session.castleManager.onUpgradeStructure(structureId, _UpgradeStructureCallback ?? (_UpgradeStructureCallback = 
						delegate(SharedTypes.StructureOperationResult result, int status)
						{
                            Debug.LogWarning(result.operationState);
							if(result.operationState != CastleActionState.Ok)
                            {
                                _Log.Error("Failed to upgrade structure {0}: structure operation result is {1}.", result.uid, result.operationState);
                                SharedTypes.CastleStructure refused = getStructure(result.uid);
                                if(refused != null)
                                {
                                    refused.upgradeCompleteTime = 0;
                                }
                            }
						}));
					}
				}
			} 
            catch (System.Exception exc) 
            { 
                _Log.Error("CastleHelper.upgradeStructure(): " + exc.ToString());
			}
        }

        #endregion

        #region Production

        public static void startProduction(int structureId, int productionSlotId)
        {
            try
			{
                // The castle sentinel is refused before the session is even read, because the
                // castle has no production slots.
                if (structureId == CastleDescription.FakeCastleStructureId)
				{
                    _Log.Error("Failed to start production: castle itself can not produce resources.");
                    return;
				}
                var session = GameCore.getSession();
                SharedTypes.CastleStructure structure = getStructure(structureId);
                if (structure == null)
				{
                    _Log.Error("Failed to start production: structure {0} not found.", structureId);
                    return;
				}
                ProductionTypeDescription productionTypeDescription = null;
                System.Collections.Generic.Dictionary<uint, ProductionSlotDescription> productionSlotDescriptions = null;
                System.Collections.Generic.Dictionary<uint, ResourceItemDescription> resourceItemDescriptions = null;
                // getProductionData fills all three references. Only the slot dictionary is used
                // below, and a null or empty dictionary means the structure has nothing to
                // produce.
                structure.getProductionData(ref productionSlotDescriptions, ref productionTypeDescription, ref resourceItemDescriptions);
                if (productionSlotDescriptions == null || productionSlotDescriptions.Count == 0)
				{
                    _Log.Error("Failed to start production in {0}: structure can not produce resources.", structureId);
                    return;
				}
                // Any id below Count passes here; with 3 slots, ids 0 to 2 pass and 3 is refused.
                // The lookups below then need that id as a key, and a missing key throws
                // KeyNotFoundException, which lands in the catch.
                if (productionSlotId >= productionSlotDescriptions.Count)
				{
                    _Log.Error("Failed to start production in {0}: invalid production slot {1}.", structureId, productionSlotId);
                    return;
				}
                // The cost is the slot's start cost, which getProductionData has already scaled by
                // the cumulative params at the structure's current upgrade level.
    			if(session.playerData.description.warPoints < productionSlotDescriptions[(uint)productionSlotId].startProductionCost_WP)
				{
					_Log.Error("Failed to start production in {0}: {1} war points required.", structureId, productionSlotDescriptions[(uint)productionSlotId].startProductionCost_WP);
					return;
                }
                // Both values are set on the local structure before the request goes out. The
                // callback below only logs a refusal and leaves them as set here.
                structure.activeSlotId = productionSlotId;
                structure.productionCompleteTime = TimeManager.getFutureTimeFromMinutes(productionSlotDescriptions[(uint)productionSlotId].productionTime);
                GameCore.getSession().castleManager.onStartProduction(
                    structureId, 
                    productionSlotId, 
                    _StartProductionCallback ?? (_StartProductionCallback = 
    				delegate(SharedTypes.StructureOperationResult result, int status)
    				{
    					if(result.operationState != CastleActionState.Ok)
    					{
                            _Log.Error("Failed to start production in {0}: structure operation result is {1}.", result.uid, result.operationState);
    					}
    				}));
			} 
            catch (System.Exception exc) 
            { 
                _Log.Error("CastleHelper.startProduction(): " + exc.ToString());
			}
        }

        #endregion

        #region Structure Unlock

        public static void unlockStructure(int structureId, bool buyBooster)
		{
			try
			{
				// The castle sentinel id is refused first, since only structures can be locked.
				if(structureId == CastleDescription.FakeCastleStructureId)
				{
					_Log.Error("Failed to unlock structure: castle itself can not be locked.");
					return;
				}
                var session = GameCore.getSession();
				SharedTypes.CastleStructure structure = getStructure(structureId);
				if(structure == null)
				{
					_Log.Error("Failed to unlock structure {0}: structure not found.", structureId);
					return;
				}
				// A structure that is not locked is refused without a server call.
				if(!structure.isLocked)
				{
					_Log.Error("Failed to unlock structure {0}: structure is not locked.", structureId);
					return;
				}
				// This delegate is not cached in a field, because it captures buyBooster and that
				// value differs per call.
				session.castleManager.onUnlockStructure(structureId, delegate(SharedTypes.StructureOperationResult result, int status) {
					if(result.operationState != CastleActionState.Ok)
					{
						_Log.Error("Failed to unlock structure {0}: unlock operation result is {1}.", result.uid, result.operationState);
					}
					else if(buyBooster)
					{
						// The booster is bought only after the server accepts the unlock.
						// boostOperation then checks isUnlocking on the local structure, so the
						// purchase goes ahead only if that flag is set by the time this callback
						// runs.
						boostOperation(result.uid, CooldownBoosterOperation.ForceUnlockStructure);
					}
				});
			}
			catch (System.Exception exc) 
			{ 
				_Log.Error("CastleHelper.unlockStructure(): " + exc.ToString());
			}
		}

        #endregion

        #region Raid Operations

        /// <summary>
        /// Runs callback at once when stamina covers one asynchronous PvP battle. Otherwise it
        /// opens the stamina shop with an action that checks stamina again and runs callback only
        /// if it is now enough. If the player still lacks stamina, the request is dropped without a
        /// log.
        /// </summary>
        private static void _checkStamina(System.Action callback)
		{
			var session = GameCore.getSession();
			// Taking the absolute value makes the check independent of the coefficient's sign: a
			// cost of -5 or 5 needs at least 5 stamina either way.
			if(session.playerData.description.stamina < System.Math.Abs(session.baseCoefficients.staminaPerAsyncPvPBattle))
			{
				Gui.StaminaMinishopForm.show(
					null,
					new Logic.CallbackAction(() => 
				{
					if(session.playerData.description.stamina >= System.Math.Abs(session.baseCoefficients.staminaPerAsyncPvPBattle))
					{
						callback.Invoke();
					}
				}));
				// This return keeps callback from running twice, once now and once from the shop.
				return;
			}
			callback.Invoke();
		}

		/// <summary>
		/// Compares the non-empty stacks in the active army with the minimum needed for a rated PvP
		/// battle. When there are too few, it queues a Yes/No message whose Yes opens the army
		/// manager. In that case callback never runs, so the player has to start the action again.
		/// </summary>
		private static void _checkArmy(System.Action callback)
		{
			var session = GameCore.getSession();
			if(session.playerData.description.activeArmyDescription.countNonEmptyStacks < session.baseCoefficients.minimumArmyStacksForRatedPvPBattle)
			{
				Logic.InfoMessageTask notify = new Logic.InfoMessageTask (InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess);
				notify.setTitle("MT_Error");
				notify.setText("MT_ArmyTooSmallForPvP_Text", session.baseCoefficients.minimumArmyStacksForRatedPvPBattle);
				notify.setButtonsCallback((InfoMessageForm.InfoButton button) => {
					if (button == InfoMessageForm.InfoButton.Yes) {
						ArmyManagerForm.Show(ArmyManagerForm.ArmyType.Army);
					}
				});
				session.addTask (notify);
				return;
			}
			callback.Invoke ();
		}
		
		public static void raidEnemyCastle(ulong heroId, bool fromPool)
		{
			try
			{
				// The nested lambdas fix the order: stamina, then army, then the battle request.
				// The try block covers only what runs now; if the shop runs the chain later, an
				// exception there is not caught here.
				_checkStamina (() => _checkArmy(() => {
					Logic.LogicSession session = GameCore.getSession ();
					// The session is marked as waiting before the request is sent. Both failure
					// branches below set it back to NO_WAITING, and a successful answer leaves it
					// as it is.
					session.setWaitingForStartBattle (Logic.LogicSession.WaitBattleState.WAIT_APVP);
					session.serverLocation.startApvpBattleRequest (
						heroId,
						fromPool,
						delegate(bool result, int status) {
							// A non-zero status counts as failure before result is read, so a
							// failed call is not reported as a false result.
							if (status != 0) {
								_Log.Error ("Failed to raid hero {0}: callback status is {1}.", heroId, status);
								session.setWaitingForStartBattle (Logic.LogicSession.WaitBattleState.NO_WAITING);
							} else if (!result) {
								_Log.Error ("Failed to raid hero {0}: callback result is {1}.", heroId, result);
								session.setWaitingForStartBattle (Logic.LogicSession.WaitBattleState.NO_WAITING);
							}
						});
				}));
			} 
			catch (System.Exception exc) 
			{ 
				_Log.Error("CastleHelper.raidEnemyCastle(): " + exc.ToString());
			}
		}

		public static void counterattack(int logId)
		{
			try
			{
				// Follows the same stamina, army and waiting-state sequence as raidEnemyCastle,
				// but the request names a castle log entry instead of a hero.
				_checkStamina (() => _checkArmy(() => {
					Logic.LogicSession session = GameCore.getSession ();
					session.setWaitingForStartBattle (Logic.LogicSession.WaitBattleState.WAIT_APVP);
					session.castleManager.onStartLogCounterAttack (
					logId, 
					delegate(CastleLogCounterattackResult result, int status) {
						if (status != 0) {
							_Log.Error ("Failed to counterattack: callback status is {0}.", status);
							session.setWaitingForStartBattle (Logic.LogicSession.WaitBattleState.NO_WAITING);
						} else if (result.operationState != CastleActionState.Ok) {
							_Log.Error ("Failed to counterattack: callback result is {0}.", result.operationState);
							session.setWaitingForStartBattle (Logic.LogicSession.WaitBattleState.NO_WAITING);
						}
					});
				}));
			} 
			catch (System.Exception exc) 
			{ 
				_Log.Error("CastleHelper.counterattack(): " + exc.ToString());
			}
		}
		#endregion

        #region Booster purchasing

        /// <summary>
        /// First checks that the target is in the state the booster would shorten. It then creates
        /// a CastleBoosterTradeTask, adds it to the session and fills in the structure, operation,
        /// shop lot and item description.
        /// </summary>
        public static void boostOperation(int structureId, SharedTypes.CooldownBoosterOperation operation)
        {
            try
            {
                var session = GameCore.getSession();
                if (structureId == CastleDescription.FakeCastleStructureId)
                {
                    // For the castle sentinel id, only ForceUpgradeStructure is accepted, and only
                    // while the castle is upgrading.
                    switch (operation)
                    {
                        case CooldownBoosterOperation.ForceUpgradeStructure:
                            if (!session.playerData.castle.castle.isUpgrading)
                            {
                                _Log.Error("Failed to boost castle upgrade: castle is not upgrading now.");
                                return;
                            }
                            break;
                        default:
                            _Log.Error("Failed to boost castle operation: unsupported operation {0}.", operation);
                            return;
                    }
                }
                else
                {
                    SharedTypes.CastleStructure structure = getStructure(structureId);
                    if (structure == null)
                    {
                        _Log.Error("Failed to boost structure operation: structure {0} not found.", structureId);
                        return;
                    }
                    switch (operation)
                    {
                        // ForceUpgradeStructure and ForceBuildStructure both require isUpgrading,
                        // since upgradeStructure sends builds and upgrades down the same path.
                        case CooldownBoosterOperation.ForceUpgradeStructure:
                            if (!structure.isUpgrading)
                            {
                                _Log.Error("Failed to boost structure construction: structure {0} is not under construction.", structureId);
                                return;
                            }
                            break;
                        case CooldownBoosterOperation.ForceBuildStructure:
                            if (!structure.isUpgrading)
                            {
                                _Log.Error("Failed to boost structure upgrade: structure {0} is not upgrading.", structureId);
                                return;
                            }
                            break;
                        // Production and unlock boosters each need their own in-progress flag; any
                        // other operation falls to the default branch and is refused.
                        case CooldownBoosterOperation.ForceCompleteProduction:
                            if (!structure.isProducing)
                            {
                                _Log.Error("Failed to boost structure production: structure {0} is not producing.", structureId);
                                return;
                            }
                            break;
                        case CooldownBoosterOperation.ForceUnlockStructure:
                            if (!structure.isUnlocking)
                            {
                                _Log.Error("Failed to boost structure unlock: structure {0} is not unlocking.", structureId);
                                return;
                            }
                            break;
                        default:
                            _Log.Error("Failed to boost structure operation: unsupported operation {0}.", operation);
                            return;
                    }
                }
                // Both lookups use the booster item id from the castle description, so the item
                // defaults and the shop lot refer to the same item.
                ItemDesc itemDesc = ItemsCollection.the.getItemDefaults(session.castleDescription.getBooster().boosterItemId);
                SharedTypes.ItemForCredits2 shopItem = session.playerData.itemsForCredits.getLotDataByItemId(session.castleDescription.getBooster().boosterItemId);
                Logic.CastleBoosterTradeTask _trade = new Logic.CastleBoosterTradeTask();
                // The task is added to the session first, and its four fields are set right after
                // in the same call.
                GameCore.getSession().addTask(_trade);
                _trade.structureId = structureId;
                _trade.boosterOperation = operation;
                _trade.shopItem = shopItem;
                _trade.itemDesc = itemDesc;
            }
            catch (System.Exception exc)
            {
                _Log.Error("CastleHelper._buyBooster(): " + exc.ToString());
            }
		}

        #endregion

		#endregion
    }
}
