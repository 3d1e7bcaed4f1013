/*
 * Turns patrol-mode results into display rows for the patrol list view. getDataByIndex picks one
 * result and dispatches on its result type to a parser that builds a type-specific
 * ListViewInitData subclass. Each parser fills in the elapsed time, and depending on the type also
 * army details from the current session and reward text keys and icon paths. getFinishItem builds
 * the closing row from a finish duration and a money total. Result types that match no case, and
 * reward types that don't fit a victory, yield null.
 */
using SharedTypes;
using System;
using System.Linq;
using Gui;

namespace PatrolMode
{
    /// <summary>
    /// Common base for the list rows; time holds an hh:mm string and itemType defaults to Defeat.
    /// </summary>
    public class ListViewInitData
    {
        public string time;
        public bool doubleReward;
        public Gui.PatrolModeListVeiwItem.ItemType itemType = Gui.PatrolModeListVeiwItem.ItemType.Defeat;
    }

    public class PatrolModeDataParser
    {
        static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(PatrolModeDataParser));

        /// <summary>
        /// Both icon prefixes point at the same folder; army and creature icon names are appended
        /// to pathToUnitsIcons.
        /// </summary>
        public const string pathToUnitsIcons = "textures/units_avatars/";
        public const string pathToArmyIcons = "textures/units_avatars/";

        /// <summary>
        /// Returns null when data or its reward list is null or empty, when index is past the end,
        /// or when the result type matches no case. Each case receives the patrol start time so the
        /// row shows time relative to it.
        /// </summary>
        public static ListViewInitData getDataByIndex(PatrolModeData data, int index)
        {
            ListViewInitData result = null;
            if (data != null && data.listRewards != null
                && data.listRewards.Count > 0
                && index < data.listRewards.Count)
            {
                PatrolResult pr = data.listRewards[index];
                switch ((PatrolResultType)pr.patrolResultType)
                {
                    case PatrolResultType.Defeat:
                        result = _parseForDefeat(data.startTime, pr, data.doubleReward);
                        break;
                    case PatrolResultType.Found_Treasure:
                        result = _parseForFoundTreasure(data.startTime, pr, data.doubleReward);
                        break;
                    case PatrolResultType.Victory:
                        result = _parseForVictory(data.startTime, pr, data.doubleReward);
                        break;
                    case PatrolResultType.Found_Money:
                        result = _parseForFoundMoney(data.startTime, pr, data.doubleReward);
                        break;
                }
            }
            return result;
        }
        public static ListViewInitData getFinishItem(long finishTime, bool doubleReward, uint money)
        {
            return _createFinishItem(finishTime, doubleReward, money);
        }


        /// <summary>
        /// Defeat rows carry only the time and army details; doubleReward is not stored.
        /// </summary>
        private static DefeatListViewInitData _parseForDefeat(long timeStart, PatrolResult data, bool doubleReward)
        {
            DefeatListViewInitData o = new DefeatListViewInitData();
            _addTime(timeStart, data.eventTime, o);
            _fillArmyData(data, out o.armyIcon, out o.armyLevel, out o.armyName);
            return o;
        }
        /// <summary>
        /// Treasure rows get only the time.
        /// </summary>
        private static FindTreasureListViewInitData _parseForFoundTreasure(long timeStart, PatrolResult data, bool doubleReward)
        {
            FindTreasureListViewInitData o = new FindTreasureListViewInitData();
            _addTime(timeStart, data.eventTime, o);

            return o;
        }
        private static FindMoneyListViewInitData _parseForFoundMoney(long timeStart, PatrolResult data, bool doubleReward)
        {
            // rewardDescrParam holds the money amount taken from item.param.
            FindMoneyListViewInitData o = new FindMoneyListViewInitData();
            _addTime(timeStart, data.eventTime, o);
            o.rewardDescrParam = data.item.param;
            o.doubleReward = doubleReward;
            return o;
        }
        /// <summary>
        /// Army data is filled before the reward switch, and the reward type sets exactly one of
        /// isCreatures, isExp or isGold. Treasure or unknown reward types log an error and return
        /// null, which getDataByIndex passes on.
        /// </summary>
        private static VictoryListViewInitData _parseForVictory(long timeStart, PatrolResult data, bool doubleReward)
        {
            VictoryListViewInitData o = new VictoryListViewInitData();
            _addTime(timeStart, data.eventTime, o);
            o.doubleReward = doubleReward;
            _fillArmyData(data, out o.armyIcon, out o.armyLevel, out o.armyName);
            switch ((PatrolResultItemType)data.item.type)
            {
                case PatrolResultItemType.Creatures:
                    o.isCreatures = true;

                    _addRewardCreatures(data, out o.rewardDescr, out o.rewardDescrParam, out o.rewardIcon, ref o.creatureName);
                    break;
                case PatrolResultItemType.Experience:
                    o.isExp = true;
                    _addRewardExperience(data, out o.rewardDescr, out o.rewardDescrParam, out o.rewardIcon);
                    break;
                case PatrolResultItemType.Money:
                    o.isGold = true;
                    _addRewardMoney(data, out o.rewardDescr, out o.rewardDescrParam, out o.rewardIcon);
                    break;
                case PatrolResultItemType.Treasure:
                    _log.Error("Bad reward type ({0}) for Victory in battle", (PatrolResultItemType)data.item.type);
                    return null;
                default:
                    _log.Error("Unknown reward = '{0}'", (PatrolResultItemType)data.item.type);
                    return null;
            }
            return o;
        }
        /// <summary>
        /// finishTime is read as a tick count rather than a binary DateTime; 36,000,000,000 ticks
        /// is one hour and shows as 01:00. Days are dropped, so 25 hours also shows as 01:00.
        /// </summary>
        private static ListViewInitData _createFinishItem(long finishTime, bool doubleReward, uint money)
        {
            FinishListViewInitData o = new FinishListViewInitData();
            TimeSpan ts = TimeSpan.FromTicks(finishTime);
            o.time = String.Format("{0:00}:{1:00}", ts.Hours, ts.Minutes);
            o.doubleReward = doubleReward;
            o.money = money;
            return o;
        }


        /// <summary>
        /// Both values are binary DateTime forms, and only the hours and minutes of their
        /// difference are shown. 90 minutes gives 01:30, and whole days are dropped.
        /// </summary>
        private static void _addTime(long timeStart, long timeEvent, ListViewInitData item)
        {
            TimeSpan ts = DateTime.FromBinary(timeEvent) - DateTime.FromBinary(timeStart);
            item.time = String.Format("{0:00}:{1:00}", ts.Hours, ts.Minutes);
        }
        /// <summary>
        /// The level always comes from the result; icon and name stay empty when there is no
        /// session, no army container or no matching army.
        /// </summary>
        private static void _fillArmyData(PatrolResult data, out string icon, out uint lvl, out string name)
        {
            lvl = data.armyLevel;
            icon = string.Empty;
            name = string.Empty;
            Logic.LogicSession ls = GameCore.getSession();
            if (ls != null && ls.armiesContainer != null)
            {
                Logic.ArmyTemplate army = ls.armiesContainer.getArmy(data.armyId);
                if (army != null)
                {
                    icon = pathToUnitsIcons + army.icon;
                    name = army.name;
                }
            }
        }
        /// <summary>
        /// rewardDescr is a text key, the unit count comes from item.addParam and item.param is the
        /// creature id. If no description matches, the icon is empty and creatyreName keeps its
        /// incoming value, which is why it is passed by ref rather than out.
        /// </summary>
        private static void _addRewardCreatures(PatrolResult data, out string rewardDescr, out uint rewardDescrParam, out string rewardIcon, ref string creatyreName)
        {
            rewardDescr = "PMP_ListItem_Reward_Units";
            rewardDescrParam = data.item.addParam;
            DataStructs.ArmyUnit desc = DataStructs.ArmyUnit.getDescByCreatureId(data.item.param);
            if (desc == null)
            {
                rewardIcon = string.Empty;
            }
            else
            {
                rewardIcon = pathToUnitsIcons + desc.icon;
                creatyreName = desc.name;
            }
        }
        /// <summary>
        /// Experience and money rewards use fixed icons and put the amount from item.param into
        /// rewardDescrParam.
        /// </summary>
        private static void _addRewardExperience(PatrolResult data, out string rewardDescr, out uint rewardDescrParam, out string rewardIcon)
        {
            rewardDescr = "PMP_ListItem_Reward_Exp";
            rewardDescrParam = data.item.param;
            rewardIcon = "textures/interface/PatrolMode/ic_experience_30x30";
        }
        private static void _addRewardMoney(PatrolResult data, out string rewardDescr, out uint rewardDescrParam, out string rewardIcon)
        {
            rewardDescr = "PMP_ListItem_Reward_Money";
            rewardDescrParam = data.item.param;
            rewardIcon = "textures/interface/PatrolMode/ic_money_30x30";
        }

    }

}
