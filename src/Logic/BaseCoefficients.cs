/*
 * Holds the game's balance values as fields with defaults in their initializers, which Load
 * overwrites from a storage folder parsed from base_coefficients.xml. Each scalar read passes the
 * field's current value as its fallback. Each list or tier table is replaced whole only when its
 * folder exists and is non-empty, while matrices are updated cell by cell. The constructor must
 * run before Load so that both matrices start at 1. Lookup methods guard every index and return a
 * fixed fallback when it is out of range. The per-tier static tables are shared by all instances,
 * so a Load on any instance replaces them for every reader.
 */
using System;
using System.Collections.Generic;

using Common.Logger;
using SharedTypes;
using Storage;
using Units;

namespace Logic
{
    /// <summary>
    /// The game's balance constants, read once at start from base_coefficients.xml. A value missing
    /// from the file keeps its default. Tables by tier (morale, resurrection, upgrade items) are
    /// static, because morale data reads them without a session.
    /// </summary>
    public class BaseCoefficients
    {
        /// <summary>
        /// Written to only on the failure path of Load.
        /// </summary>
        private static readonly Logger _log = Logger.@get(typeof(BaseCoefficients));

        /// <summary>
        /// Load appends this name directly to its dataPath argument with no separator, so dataPath
        /// must already end with one.
        /// </summary>
        public const string FILE_NAME = "base_coefficients.xml";

        #region army and units

        /// <summary>
        /// These four stack-size thresholds ascend by default (5, 10, 20, 50); Load reads each
        /// independently and does not enforce their order.
        /// </summary>
        public int fewUnitsInStack = 5;
        public int aLittleUnitsInStack = 10;
        public int aGroupOfUnitsInStack = 20;
        public int manyUnitsInStack = 50;
        public int dieCostResurrectCoeff = 1;
        public float maxBuyingUnitsLeadershipCoeff = 1f;
        public int maxBuyingScrolls = 99;
        public int minimumArmyStacksForRatedPvPBattle = 1;
        public float walkSpeed = 4f;
        public float subnodeArrivalTime = 1f;
        public double secondsOfMovePerStaminaPoint = 60;
        /// <summary>
        /// The constructor sets every cell of its matrix to 1 for each UnitClass pair below
        /// MAX_VAL; Load then overwrites only the cells the file names.
        /// </summary>
        public Matrix5x5<float> patrolModeBallanceCoeff = new Matrix5x5<float>();
        public int patrolModeCooldown = 60;

        /// <summary>
        /// Indexed by (int)UnitTir through _byTier; a file list of any length replaces all three
        /// entries, and tiers past its end read as 1.
        /// </summary>
        private float[] _expTierMult = { 1f, 1.5f, 2f };
        private uint[] _staminaResurrect = { 1, 2, 3 };
        /// <summary>
        /// uint.MaxValue is also what getCrystalResurrectItem returns for a tier outside the array,
        /// the same value getFeatureItem returns for an absent feature.
        /// </summary>
        private uint[] _crystalResurrectItem = { uint.MaxValue, uint.MaxValue, uint.MaxValue };
        /// <summary>
        /// Indexed by stack slot, not by tier: with the defaults, slots 0 and 1 give 0, slots 2 and
        /// 3 give 1, and slot 4 gives 2; getTierByStack caps each value at T3.
        /// </summary>
        private uint[] _tierByStack = { 0, 0, 1, 1, 2 };
        /// <summary>
        /// Rows are the caster class and columns the target class; the array starts at 0 and the
        /// constructor sets every cell to 1.
        /// </summary>
        private float[,] _damageCoeff = new float[(int)UnitClass.MAX_VAL, (int)UnitClass.MAX_VAL];

        /// <summary>
        /// These static tables are written by the instance method Load, so the last Load on any
        /// instance decides what all static lookups return.
        /// </summary>
        private static float[] _maxCreatureMoral = { 100f, 100f, 100f };
        private static float[] _minCreatureMoral = { 20f, 20f, 20f };
        private static int[] _restoreCreatureMoralPeriod = { 10, 15, 20 };
        private static uint[] _feedCreatureMoralCost = { 1, 2, 3 };
        private static uint[] _upgradeCreatureItemId = { uint.MaxValue, uint.MaxValue, uint.MaxValue };

        #endregion

        #region battle

        public float basePVEStepTime = 30f;
        public float basePVPStepTime = 30f;
        public float basePVESavedTimeCoeff = 0f;
        public float basePVPSavedTimeCoeff = 0f;
        public float addinBattleModCoeff = 0.05f;
        public float minBattleMod = 0.5f;
        public float maxBattleMod = 2f;
        public float critMod = 2f;
        public float maxCritChance = 100f;
        public float attenuateDamagePerCellCoeff = 0f;
        public float maxDamagePenaltyCoeff = 0f;
        public int maxCountSellUsingPerRound = 1;
        public int globalStartSpellCooldownForPvp = 0;
        public int globalStartFriendSpellCooldown = 0;
        public bool usePredictionUserInputInBattle = false;
        public int minPvPLevel = 1;
        public uint aPvPStartLevel = 1;
        public int staminaPerRatedPvPBattle = 0;
        public int staminaPerAsyncPvPBattle = 0;
        public int asyncPvPCacheLifeTime = 10;
        public int penaltyNextRaitedPvpOfEscape = 0;
        public int penaltyNextAsyncPvpOfEscape = 0;

        #endregion

        #region rewards

        public float sameRaceExtraBattleReward = 0f;
        public float leadershipToGold = 1f;
        public double leadershipToExp = 1;
        public float expLevelDeltaMultChange = 0.1f;
        public int noExpForOpponentLevelBelow = 10;
        public float battleReward_Gold_CoeffForKilledCreature = 1f;
        public float battleReward_Gold_EloDiffMin = 0f;
        public float battleReward_Gold_EloDiffCoeff = 0f;
        public float battleReward_Gold_AsyncPvpCoeff = 1f;
        public SimpleCastleCoeff simpleCastleCoeff = new SimpleCastleCoeff();
        public QuestsParams questsParams = new QuestsParams();
        public List<StartupItemDescription> tutorialCompleteGifts = new List<StartupItemDescription>();
        public int tutorialBattleShareReward = 0;
        public int pvpShareReward = 0;
        public uint giveCollectionItem_RewardItemId = uint.MaxValue;

        /// <summary>
        /// Empty by default, so getLegionBonusGoldCoeff and getStolenGoldByLegionCoeff return 0 for
        /// every legion until the file supplies a list.
        /// </summary>
        private float[] _legionBonusGoldCoeff = new float[0];
        private float[] _stolenGoldByLegionCoeff = new float[0];
        /// <summary>
        /// With the default 0, getCreatureCostByLvlCoeff returns 1 at every level.
        /// </summary>
        private float _creatureCostByLvlCoeff = 0f;

        #endregion

        #region loot

        public float veryLowProbability = 0.05f;
        public float lowProbability = 0.15f;
        public float moderateProbability = 0.35f;
        public float highProbability = 0.65f;
        public float veryHighProbability = 0.9f;
        public double rubyLifeTime = 24;
        public double rubyCooldownTime = 1;

        #endregion

        #region shop and items

        public float sellEquipmentCoeff = 0.25f;
        public uint fullBoosterItemId = uint.MaxValue;
        public uint tacticBookItemId = uint.MaxValue;
        /// <summary>
        /// Unlike the other item ids, this one is signed and read with GetItemAsInt, so its default
        /// of -1 is kept as a negative number.
        /// </summary>
        public int armyResetCooldownItemId = -1;
        public uint rePickApvpOpponentItemId = uint.MaxValue;
        public uint powerRune_itemId = uint.MaxValue;
        public uint powerRune_minUserLevel = 1;
        public uint powerRune_minArmyPower = 0;
        public uint powerRune_freqOffer = 0;
        public long defaultLastPayUnixTime = 0;
        public List<uint> premiumLicenseShopContent = new List<uint>();
        public int premiumLicenseOfferFirstRemindTime = 0;
        public uint premiumLicenseOfferStaminaTreshold = 0;

        /// <summary>
        /// Holds only features whose item id in the file differs from uint.MaxValue; features
        /// without an entry make getFeatureItem return uint.MaxValue.
        /// </summary>
        private Dictionary<FeatureBuyType, uint> _featureItems = new Dictionary<FeatureBuyType, uint>();

        #endregion

        #region social, dungeon, workshop

        public long staminaHelp_maxStaminaCount = 0;
        public double staminaHelp_requestTimeout = 24;
        public int dungeonRequestCooldownHours = 24;
        public int dungeonMaxFriendsCooldownCount = 0;
        public uint limitCountOfRequestAskCollectionComponent = 0;
        public double timeoutActivateRequestAskCollectionComponent = 24;
        public int unavailableCollectionsToShow = 0;
        public float questHintTimeout = 10f;
        public int textEventTimeout = 24;

        #endregion

        #region clans

        /// <summary>
        /// Null until Load runs; both return paths of Load assign it, the failure path with a null
        /// folder.
        /// </summary>
        public ClanLevelTable clanLevelTable;
        public uint clan_minPlayerLevel = 1;
        public int clan_maxMembersCount = 50;
        public int clan_inviteAnswerTimeout = 60;
        public int clan_inviteRequestTimeout = 60;
        public int clan_inviteCountPerTimeout = 10;
        public string clan_shortNamePrefix = "[";
        public string clan_shortNameSuffix = "]";
        public int clan_shortNameSymbolsMinCount = 2;
        public int clan_shortNameSymbolsMaxCount = 5;
        public int clan_fullNameSymbolsMinCount = 3;
        public int clan_fullNameSymbolsMaxCount = 20;
        public int clan_maxLengthMsgOfTheDay = 200;
        public uint clan_createItemId = uint.MaxValue;
        public uint clan_renameItemId = uint.MaxValue;
        public uint clan_itemIdBuyPoints = uint.MaxValue;
        public int clan_pointsLimitPerItemForDonate = 0;
        public double clan_coeff1CalcPointsPerItemForDonate = 0;
        public double clan_coeff2CalcPointsPerItemForDonate = 0;
        public double clan_coeff3CalcTokensPerPointForDonate = 0;

        #endregion

        /// <summary>
        /// Without this loop _damageCoeff would be all 0, so every class pair the file leaves out
        /// would scale damage to nothing; with 1 an absent cell leaves a product unchanged.
        /// </summary>
        public BaseCoefficients()
        {
            for (int i = 0; i < (int)UnitClass.MAX_VAL; ++i)
            {
                for (int j = 0; j < (int)UnitClass.MAX_VAL; ++j)
                {
                    _damageCoeff[i, j] = 1f;
                    patrolModeBallanceCoeff.matrix[i, j] = 1f;
                }
            }
        }

        /// <summary>
        /// Reads dataPath + base_coefficients.xml; false when the file is missing, and every value
        /// then keeps its default.
        /// </summary>
        public bool Load(string dataPath)
        {
            CStorageFolder f = new CStorageFolder();
            if (!CStorageSerializer.loadFromFile(dataPath + FILE_NAME, f, false, true))
            {
                // Every field keeps its initializer value, but clanLevelTable is still built (from
                // a null folder) so that it is not left null after a failed load.
                _log.Error("Base coefficients not loaded, defaults used");
                clanLevelTable = new ClanLevelTable(null);
                return false;
            }

            // Each scalar passes the field itself as the fallback, so a key missing from the file
            // keeps the default, or, on a second Load, the value from the previous one.
            fewUnitsInStack = f.GetItemAsInt("fewUnitsInStack", fewUnitsInStack);
            aLittleUnitsInStack = f.GetItemAsInt("aLittleUnitsInStack", aLittleUnitsInStack);
            aGroupOfUnitsInStack = f.GetItemAsInt("aGroupOfUnitsInStack", aGroupOfUnitsInStack);
            manyUnitsInStack = f.GetItemAsInt("manyUnitsInStack", manyUnitsInStack);
            dieCostResurrectCoeff = f.GetItemAsInt("dieCostResurrectCoeff", dieCostResurrectCoeff);
            maxBuyingUnitsLeadershipCoeff = f.GetItemAsFloat("maxBuyingUnitsLeadershipCoeff", maxBuyingUnitsLeadershipCoeff);
            maxBuyingScrolls = f.GetItemAsInt("maxBuyingScrolls", maxBuyingScrolls);
            minimumArmyStacksForRatedPvPBattle = f.GetItemAsInt("minimumArmyStacksForRatedPvPBattle", minimumArmyStacksForRatedPvPBattle);
            walkSpeed = f.GetItemAsFloat("walkSpeed", walkSpeed);
            subnodeArrivalTime = f.GetItemAsFloat("subnodeArrivalTime", subnodeArrivalTime);
            secondsOfMovePerStaminaPoint = f.GetItemAsDouble("secondsOfMovePerStaminaPoint", secondsOfMovePerStaminaPoint);
            patrolModeCooldown = f.GetItemAsInt("patrolModeCooldown", patrolModeCooldown);
            // Cells not present in the file keep the 1 set by the constructor, or a value from an
            // earlier Load.
            _readMatrix(f.GetFolder("patrolModeBallanceCoeff"), patrolModeBallanceCoeff.matrix);
            _readMatrix(f.GetFolder("damageCoeff"), _damageCoeff);

            // Each array is replaced whole and takes the file's length: a list of two items for
            // expTierMult makes getExpTierMult return its 1f fallback for tier index 2.
            _expTierMult = _readFloats(f.GetFolder("expTierMult"), _expTierMult);
            _staminaResurrect = _readUInts(f.GetFolder("staminaResurrect"), _staminaResurrect);
            _crystalResurrectItem = _readUInts(f.GetFolder("crystalResurrectItem"), _crystalResurrectItem);
            _tierByStack = _readUInts(f.GetFolder("tierByStack"), _tierByStack);
            // These assignments replace the static tables shared by all instances, not just this
            // one's.
            _maxCreatureMoral = _readFloats(f.GetFolder("maxCreatureMoral"), _maxCreatureMoral);
            _minCreatureMoral = _readFloats(f.GetFolder("minCreatureMoral"), _minCreatureMoral);
            _restoreCreatureMoralPeriod = _readInts(f.GetFolder("restoreCreatureMoralPeriod"), _restoreCreatureMoralPeriod);
            _feedCreatureMoralCost = _readUInts(f.GetFolder("feedCreatureMoralCost"), _feedCreatureMoralCost);
            _upgradeCreatureItemId = _readUInts(f.GetFolder("upgradeCreatureItemId"), _upgradeCreatureItemId);
            // The tactic books and chance of each creature upgrade level, by tier ("level:books:chance;..." in tier_1..3).
            DataStructs.UpgradeUnit.UpgradeUnitManager.loadUpgradeCreatureData(f.GetFolder("upgradeCreatureCost"));

            basePVEStepTime = f.GetItemAsFloat("basePVEStepTime", basePVEStepTime);
            basePVPStepTime = f.GetItemAsFloat("basePVPStepTime", basePVPStepTime);
            basePVESavedTimeCoeff = f.GetItemAsFloat("basePVESavedTimeCoeff", basePVESavedTimeCoeff);
            basePVPSavedTimeCoeff = f.GetItemAsFloat("basePVPSavedTimeCoeff", basePVPSavedTimeCoeff);
            addinBattleModCoeff = f.GetItemAsFloat("addinBattleModCoeff", addinBattleModCoeff);
            minBattleMod = f.GetItemAsFloat("minBattleMod", minBattleMod);
            maxBattleMod = f.GetItemAsFloat("maxBattleMod", maxBattleMod);
            critMod = f.GetItemAsFloat("critMod", critMod);
            maxCritChance = f.GetItemAsFloat("maxCritChance", maxCritChance);
            attenuateDamagePerCellCoeff = f.GetItemAsFloat("attenuateDamagePerCellCoeff", attenuateDamagePerCellCoeff);
            maxDamagePenaltyCoeff = f.GetItemAsFloat("maxDamagePenaltyCoeff", maxDamagePenaltyCoeff);
            maxCountSellUsingPerRound = f.GetItemAsInt("maxCountSellUsingPerRound", maxCountSellUsingPerRound);
            globalStartSpellCooldownForPvp = f.GetItemAsInt("globalStartSpellCooldownForPvp", globalStartSpellCooldownForPvp);
            globalStartFriendSpellCooldown = f.GetItemAsInt("globalStartFriendSpellCooldown", globalStartFriendSpellCooldown);
            // The flag is stored in the file as an integer: 0 reads as false, and any other value
            // reads as true.
            usePredictionUserInputInBattle = f.GetItemAsInt("usePredictionUserInputInBattle", usePredictionUserInputInBattle ? 1 : 0) != 0;
            minPvPLevel = f.GetItemAsInt("minPvPLevel", minPvPLevel);
            aPvPStartLevel = f.GetItemAsUInt("aPvPStartLevel", aPvPStartLevel);
            staminaPerRatedPvPBattle = f.GetItemAsInt("staminaPerRatedPvPBattle", staminaPerRatedPvPBattle);
            staminaPerAsyncPvPBattle = f.GetItemAsInt("staminaPerAsyncPvPBattle", staminaPerAsyncPvPBattle);
            asyncPvPCacheLifeTime = f.GetItemAsInt("asyncPvPCacheLifeTime", asyncPvPCacheLifeTime);
            penaltyNextRaitedPvpOfEscape = f.GetItemAsInt("penaltyNextRaitedPvpOfEscape", penaltyNextRaitedPvpOfEscape);
            penaltyNextAsyncPvpOfEscape = f.GetItemAsInt("penaltyNextAsyncPvpOfEscape", penaltyNextAsyncPvpOfEscape);

            sameRaceExtraBattleReward = f.GetItemAsFloat("sameRaceExtraBattleReward", sameRaceExtraBattleReward);
            leadershipToGold = f.GetItemAsFloat("leadershipToGold", leadershipToGold);
            leadershipToExp = f.GetItemAsDouble("leadershipToExp", leadershipToExp);
            expLevelDeltaMultChange = f.GetItemAsFloat("expLevelDeltaMultChange", expLevelDeltaMultChange);
            noExpForOpponentLevelBelow = f.GetItemAsInt("noExpForOpponentLevelBelow", noExpForOpponentLevelBelow);
            battleReward_Gold_CoeffForKilledCreature = f.GetItemAsFloat("battleReward_Gold_CoeffForKilledCreature", battleReward_Gold_CoeffForKilledCreature);
            battleReward_Gold_EloDiffMin = f.GetItemAsFloat("battleReward_Gold_EloDiffMin", battleReward_Gold_EloDiffMin);
            battleReward_Gold_EloDiffCoeff = f.GetItemAsFloat("battleReward_Gold_EloDiffCoeff", battleReward_Gold_EloDiffCoeff);
            battleReward_Gold_AsyncPvpCoeff = f.GetItemAsFloat("battleReward_Gold_AsyncPvpCoeff", battleReward_Gold_AsyncPvpCoeff);
            // Indexed by legion number; a missing or empty folder keeps the previous array, which
            // is empty by default.
            _legionBonusGoldCoeff = _readFloats(f.GetFolder("legionBonusGoldCoeff"), _legionBonusGoldCoeff);
            _stolenGoldByLegionCoeff = _readFloats(f.GetFolder("stolenGoldByLegionCoeff"), _stolenGoldByLegionCoeff);
            _creatureCostByLvlCoeff = f.GetItemAsFloat("creatureCostByLvlCoeff", _creatureCostByLvlCoeff);
            // An empty folder stands in for a missing one, so loadData always receives a folder
            // object.
            simpleCastleCoeff.loadData(f.GetFolder("simpleCastleCoeff") ?? new CStorageFolder());
            questsParams.Deserialize(f.GetFolder("questsParams"));
            // Replaced by a fresh list on every Load, which is empty when the folder is missing,
            // so the list from the initializer or an earlier Load is dropped.
            tutorialCompleteGifts = _readItems(f.GetFolder("tutorialCompleteGifts"));
            tutorialBattleShareReward = f.GetItemAsInt("tutorialBattleShareReward", tutorialBattleShareReward);
            pvpShareReward = f.GetItemAsInt("pvpShareReward", pvpShareReward);
            giveCollectionItem_RewardItemId = f.GetItemAsUInt("giveCollectionItem_RewardItemId", giveCollectionItem_RewardItemId);

            veryLowProbability = f.GetItemAsFloat("veryLowProbability", veryLowProbability);
            lowProbability = f.GetItemAsFloat("lowProbability", lowProbability);
            moderateProbability = f.GetItemAsFloat("moderateProbability", moderateProbability);
            highProbability = f.GetItemAsFloat("highProbability", highProbability);
            veryHighProbability = f.GetItemAsFloat("veryHighProbability", veryHighProbability);
            rubyLifeTime = f.GetItemAsDouble("rubyLifeTime", rubyLifeTime);
            rubyCooldownTime = f.GetItemAsDouble("rubyCooldownTime", rubyCooldownTime);

            sellEquipmentCoeff = f.GetItemAsFloat("sellEquipmentCoeff", sellEquipmentCoeff);
            fullBoosterItemId = f.GetItemAsUInt("fullBoosterItemId", fullBoosterItemId);
            tacticBookItemId = f.GetItemAsUInt("tacticBookItemId", tacticBookItemId);
            armyResetCooldownItemId = f.GetItemAsInt("armyResetCooldownItemId", armyResetCooldownItemId);
            rePickApvpOpponentItemId = f.GetItemAsUInt("rePickApvpOpponentItemId", rePickApvpOpponentItemId);
            powerRune_itemId = f.GetItemAsUInt("powerRune_itemId", powerRune_itemId);
            powerRune_minUserLevel = f.GetItemAsUInt("powerRune_minUserLevel", powerRune_minUserLevel);
            powerRune_minArmyPower = f.GetItemAsUInt("powerRune_minArmyPower", powerRune_minArmyPower);
            powerRune_freqOffer = f.GetItemAsUInt("powerRune_freqOffer", powerRune_freqOffer);
            defaultLastPayUnixTime = f.GetItemAsInt64("defaultLastPayUnixTime", defaultLastPayUnixTime);
            // The current contents are passed as the default array, so with a missing or empty
            // folder the list is rebuilt from its own items.
            premiumLicenseShopContent = new List<uint>(_readUInts(f.GetFolder("premiumLicenseShopContent"), premiumLicenseShopContent.ToArray()));
            premiumLicenseOfferFirstRemindTime = f.GetItemAsInt("premiumLicenseOfferFirstRemindTime", premiumLicenseOfferFirstRemindTime);
            premiumLicenseOfferStaminaTreshold = f.GetItemAsUInt("premiumLicenseOfferStaminaTreshold", premiumLicenseOfferStaminaTreshold);
            // Each FeatureBuyType member name is looked up as a key, with uint.MaxValue as the
            // fallback; a member whose key is missing is skipped. The dictionary is not cleared
            // first, so entries from an earlier Load stay unless overwritten.
            CStorageFolder features = f.GetFolder("featureItems");
            if (features != null)
            {
                foreach (FeatureBuyType type in Enum.GetValues(typeof(FeatureBuyType)))
                {
                    uint itemId = features.GetItemAsUInt(type.ToString(), uint.MaxValue);
                    if (itemId != uint.MaxValue)
                        _featureItems[type] = itemId;
                }
            }

            staminaHelp_maxStaminaCount = f.GetItemAsInt64("staminaHelp_maxStaminaCount", staminaHelp_maxStaminaCount);
            staminaHelp_requestTimeout = f.GetItemAsDouble("staminaHelp_requestTimeout", staminaHelp_requestTimeout);
            dungeonRequestCooldownHours = f.GetItemAsInt("dungeonRequestCooldownHours", dungeonRequestCooldownHours);
            dungeonMaxFriendsCooldownCount = f.GetItemAsInt("dungeonMaxFriendsCooldownCount", dungeonMaxFriendsCooldownCount);
            limitCountOfRequestAskCollectionComponent = f.GetItemAsUInt("limitCountOfRequestAskCollectionComponent", limitCountOfRequestAskCollectionComponent);
            timeoutActivateRequestAskCollectionComponent = f.GetItemAsDouble("timeoutActivateRequestAskCollectionComponent", timeoutActivateRequestAskCollectionComponent);
            unavailableCollectionsToShow = f.GetItemAsInt("unavailableCollectionsToShow", unavailableCollectionsToShow);
            questHintTimeout = f.GetItemAsFloat("questHintTimeout", questHintTimeout);
            textEventTimeout = f.GetItemAsInt("textEventTimeout", textEventTimeout);

            // Built even when the folder is missing; the constructor receives null then, as on the
            // failure path.
            clanLevelTable = new ClanLevelTable(f.GetFolder("clanLevelTable"));
            clan_minPlayerLevel = f.GetItemAsUInt("clan_minPlayerLevel", clan_minPlayerLevel);
            clan_maxMembersCount = f.GetItemAsInt("clan_maxMembersCount", clan_maxMembersCount);
            clan_inviteAnswerTimeout = f.GetItemAsInt("clan_inviteAnswerTimeout", clan_inviteAnswerTimeout);
            clan_inviteRequestTimeout = f.GetItemAsInt("clan_inviteRequestTimeout", clan_inviteRequestTimeout);
            clan_inviteCountPerTimeout = f.GetItemAsInt("clan_inviteCountPerTimeout", clan_inviteCountPerTimeout);
            clan_shortNamePrefix = f.GetItemAsString("clan_shortNamePrefix", clan_shortNamePrefix);
            clan_shortNameSuffix = f.GetItemAsString("clan_shortNameSuffix", clan_shortNameSuffix);
            clan_shortNameSymbolsMinCount = f.GetItemAsInt("clan_shortNameSymbolsMinCount", clan_shortNameSymbolsMinCount);
            clan_shortNameSymbolsMaxCount = f.GetItemAsInt("clan_shortNameSymbolsMaxCount", clan_shortNameSymbolsMaxCount);
            clan_fullNameSymbolsMinCount = f.GetItemAsInt("clan_fullNameSymbolsMinCount", clan_fullNameSymbolsMinCount);
            clan_fullNameSymbolsMaxCount = f.GetItemAsInt("clan_fullNameSymbolsMaxCount", clan_fullNameSymbolsMaxCount);
            clan_maxLengthMsgOfTheDay = f.GetItemAsInt("clan_maxLengthMsgOfTheDay", clan_maxLengthMsgOfTheDay);
            clan_createItemId = f.GetItemAsUInt("clan_createItemId", clan_createItemId);
            clan_renameItemId = f.GetItemAsUInt("clan_renameItemId", clan_renameItemId);
            clan_itemIdBuyPoints = f.GetItemAsUInt("clan_itemIdBuyPoints", clan_itemIdBuyPoints);
            clan_pointsLimitPerItemForDonate = f.GetItemAsInt("clan_pointsLimitPerItemForDonate", clan_pointsLimitPerItemForDonate);
            clan_coeff1CalcPointsPerItemForDonate = f.GetItemAsDouble("clan_coeff1CalcPointsPerItemForDonate", clan_coeff1CalcPointsPerItemForDonate);
            clan_coeff2CalcPointsPerItemForDonate = f.GetItemAsDouble("clan_coeff2CalcPointsPerItemForDonate", clan_coeff2CalcPointsPerItemForDonate);
            clan_coeff3CalcTokensPerPointForDonate = f.GetItemAsDouble("clan_coeff3CalcTokensPerPointForDonate", clan_coeff3CalcTokensPerPointForDonate);
            // True only means the file was read; missing keys have already fallen back silently.
            return true;
        }

        #region lookups

        /// <summary>
        /// Tiers outside the array give 1f.
        /// </summary>
        public float getExpTierMult(UnitTir tier)
        {
            return _byTier(_expTierMult, tier, 1f);
        }

        /// <summary>
        /// Tiers outside the array give 0.
        /// </summary>
        public uint getStaminaResurrect(UnitTir tier)
        {
            return _byTier(_staminaResurrect, tier, 0u);
        }

        public uint getCrystalResurrectItem(UnitTir tier)
        {
            return _byTier(_crystalResurrectItem, tier, uint.MaxValue);
        }

        /// <summary>
        /// The highest tier a stack slot takes; with allTiers every slot takes every tier.
        /// </summary>
        public UnitTir getTierByStack(int stackIndex, bool allTiers)
        {
            // Slots outside the table count like allTiers: with the default five entries, slot 7
            // or slot -1 gives T3.
            if (allTiers || stackIndex < 0 || stackIndex >= _tierByStack.Length)
                return UnitTir.T3;
            // A file value above T3 is capped to T3; slot 4 with the default value 2 gives
            // (UnitTir)2.
            return (UnitTir)Math.Min(_tierByStack[stackIndex], (uint)UnitTir.T3);
        }

        public float getDamageCoeff(UnitClass caster, UnitClass target)
        {
            // Either class outside 0..MAX_VAL-1 gives the neutral 1 instead of an index error.
            if (caster >= UnitClass.MAX_VAL || target >= UnitClass.MAX_VAL || caster < 0 || target < 0)
                return 1f;
            return _damageCoeff[(int)caster, (int)target];
        }

        public float getLegionBonusGoldCoeff(int legion)
        {
            // Legion numbers are zero-based positions in the file's list; out of range gives 0.
            if (legion < 0 || legion >= _legionBonusGoldCoeff.Length)
                return 0f;
            return _legionBonusGoldCoeff[legion];
        }

        public float getStolenGoldByLegionCoeff(int legion)
        {
            if (legion < 0 || legion >= _stolenGoldByLegionCoeff.Length)
                return 0f;
            return _stolenGoldByLegionCoeff[legion];
        }

        /// <summary>
        /// Creature cost grows by creatureCostByLvlCoeff per hero level above the first.
        /// </summary>
        public float getCreatureCostByLvlCoeff(uint level)
        {
            // The level below 1 is clamped to 0 steps: with a coefficient of 0.1, level 3 gives 1
            // + 0.1 * 2 = 1.2, and levels 0 and 1 both give 1.
            return 1f + _creatureCostByLvlCoeff * Math.Max(0, (int)level - 1);
        }

        public uint getFeatureItem(FeatureBuyType type)
        {
            uint itemId;
            // uint.MaxValue is the same value Load treats as "absent" when it fills _featureItems.
            return _featureItems.TryGetValue(type, out itemId) ? itemId : uint.MaxValue;
        }

        public static float getMaxCreatureMoralByTier(UnitTir tier, float modifier)
        {
            // The fallback of 100 is multiplied as well: a tier outside the table with modifier
            // 1.2 gives 120, as does a default tier.
            return _byTier(_maxCreatureMoral, tier, 100f) * modifier;
        }

        public static float getMinCreatureMoralByTier(UnitTir tier)
        {
            // The fallback here is 0, while every default entry is 20.
            return _byTier(_minCreatureMoral, tier, 0f);
        }

        /// <summary>
        /// Minutes to restore one point of morale; the modifier shortens or lengthens it.
        /// </summary>
        public static int getRestoreCreatureMoralPeriodByTier(UnitTir tier, float modifier)
        {
            // Math.Round rounds halves to even: tier index 0 (10 minutes) with modifier 1.25 gives
            // 12.5, which rounds to 12; tier index 2 (20) with 0.75 gives 15.
            return (int)Math.Round(_byTier(_restoreCreatureMoralPeriod, tier, 10) * modifier);
        }

        public static uint getFeedCreatureMoralCostByTier(UnitTir tier)
        {
            // Tiers outside the table cost 1.
            return _byTier(_feedCreatureMoralCost, tier, 1u);
        }

        public static uint getUpgradeCreatureItemIdByTier(UnitTir tier)
        {
            // Tiers outside the table give uint.MaxValue.
            return _byTier(_upgradeCreatureItemId, tier, uint.MaxValue);
        }

        #endregion

        #region readers

        /// <summary>
        /// Shared by the instance and static tier lookups: a negative index or one at or beyond the
        /// array's length returns def, so a short file list never throws.
        /// </summary>
        private static T _byTier<T>(T[] values, UnitTir tier, T def)
        {
            int index = (int)tier;
            if (index < 0 || index >= values.Length)
                return def;
            return values[index];
        }

        // A list folder holds one value per item, in order.
        private static float[] _readFloats(CStorageFolder folder, float[] def)
        {
            // A missing or empty folder keeps the current array, so the file cannot reduce a table
            // to no entries.
            if (folder == null || folder.Count == 0)
                return def;
            float[] result = new float[folder.Count];
            for (int i = 0; i < folder.Count; ++i)
                result[i] = (float)CStorageItem.ToDouble(folder.GetItem(i).asString(), 0);
            return result;
        }

        private static int[] _readInts(CStorageFolder folder, int[] def)
        {
            if (folder == null || folder.Count == 0)
                return def;
            int[] result = new int[folder.Count];
            for (int i = 0; i < folder.Count; ++i)
                result[i] = folder.GetItem(i).asInt();
            return result;
        }

        /// <summary>
        /// Also used for item-id lists, whose defaults hold uint.MaxValue.
        /// </summary>
        private static uint[] _readUInts(CStorageFolder folder, uint[] def)
        {
            if (folder == null || folder.Count == 0)
                return def;
            uint[] result = new uint[folder.Count];
            for (int i = 0; i < folder.Count; ++i)
                result[i] = folder.GetItem(i).asUInt();
            return result;
        }

        // Rows r1..r5, each with the columns c1..c5.
        private static void _readMatrix(CStorageFolder folder, float[,] matrix)
        {
            // A missing folder leaves every cell, including the constructor's 1s, unchanged.
            if (folder == null)
                return;
            // The bounds come from the matrix itself, so the file cannot grow it: rows or columns
            // beyond its size are never read.
            for (int r = 0; r < matrix.GetLength(0); ++r)
            {
                // Row keys are one-based: row index 0 reads "r1", and column index 0 likewise
                // reads "c1".
                CStorageFolder row = folder.GetFolder("r" + (r + 1));
                // A missing row keeps all of its current cells.
                if (row == null)
                    continue;
                for (int c = 0; c < matrix.GetLength(1); ++c)
                    matrix[r, c] = row.GetItemAsFloat("c" + (c + 1), matrix[r, c]);
            }
        }

        private static List<StartupItemDescription> _readItems(CStorageFolder folder)
        {
            // The result is never null: a missing folder gives an empty list.
            var result = new List<StartupItemDescription>();
            if (folder == null)
                return result;
            for (int i = 0; i < folder.Count; ++i)
            {
                // Items that are not folders are skipped, so plain values in the list are ignored.
                CStorageFolder item = folder.GetItem(i) as CStorageFolder;
                if (item == null)
                    continue;
                // A missing count becomes 1; itemId is read without an explicit fallback.
                result.Add(new StartupItemDescription { itemId = item.GetItemAsUInt("itemId"), count = item.GetItemAsUInt("count", 1) });
            }
            return result;
        }

        #endregion
    }
}
