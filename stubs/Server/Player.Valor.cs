// The battle area's medals of valor: a node whose data names one ("nvmi" of the node: the wins it takes, its gold, the
// units it offers) counts the hero's victories over its armies; the last win it takes awards the medal: its gold at
// once, and the offered units in the medal's form (ValorMedalForm), where the hero picks one (RAILocation message 2,
// Protocol.MessageTypes.ValorMedalSelectUnit: the unit's index, the reward's session id).
using System.Collections.Generic;
using Logic;
using SharedTypes;

namespace GameServer
{
    public partial class Player
    {
        private int _nextValorSession = 1;
        // The medals won whose unit the hero has yet to pick: the reward's session id to the reward.
        private readonly Dictionary<int, ValorMedalReward> _valorRewards = new Dictionary<int, ValorMedalReward>();

        /// <summary>At login: the medals the hero holds and his victories toward each medal of the location's nodes.</summary>
        public void sendValorMedals()
        {
            List<CountLimitPair> wins = new List<CountLimitPair>();
            NodeContainer nodes = lobby.world.nodes(hero.locationId);
            if (nodes != null)
            {
                foreach (NodeDescription node in nodes.Nodes.Values)
                {
                    if (node.valorMedalInfo != null)
                        wins.Add(_valorWins(node));
                }
            }
            client.initHeroNodesMedal(new List<uint>(hero.valorMedals), wins);
        }

        private CountLimitPair _valorWins(NodeDescription node)
        {
            uint global = PlayerPersistentData.getGlobalNodeId((uint)hero.locationId, node.uid), count;
            hero.valorWins.TryGetValue(global, out count);
            return new CountLimitPair { nodeId = global, count = count, limit = node.valorMedalInfo.winsCountForValorMedal };
        }

        /// <summary>A won battle on a node's army counts toward the node's medal, until the hero holds it.</summary>
        public void valorWin(NodeArmy army)
        {
            NodeValorMedalInfo info = army.node.valorMedalInfo;
            uint global = PlayerPersistentData.getGlobalNodeId((uint)hero.locationId, army.node.uid), count;
            if (info == null || hero.valorMedals.Contains(global))
                return;
            hero.valorWins.TryGetValue(global, out count);
            hero.valorWins[global] = ++count;
            client.onSetValorMedalVictoriesCount(_valorWins(army.node));
            if (count < info.winsCountForValorMedal)
                return;
            hero.valorMedals.Add(global);
            hero.money += info.moneyRewardForValorMedal;
            ValorMedalReward reward = new ValorMedalReward { nodId = global, count = count, money = info.moneyRewardForValorMedal, units = info.getRemoteUnitsReward() };
            int session = _nextValorSession++;
            if (reward.units != null)
                _valorRewards[session] = reward;
            ServerHost.Log("medal of valor of node " + army.node.uid + ": gold " + reward.money + ", units offered " + (reward.units != null ? reward.units.Count : 0));
            client.onSetValorMedal(global, true);
            client.onSetValorMedalReward(reward, session);
            heroChanged();
        }

        /// <summary>The unit the hero picked from a medal's reward (its index, the reward's session id) joins his army.</summary>
        public void pickValorUnit(string index, int session)
        {
            ValorMedalReward reward;
            int i;
            if (!_valorRewards.TryGetValue(session, out reward) || !int.TryParse(index, out i) || i < 0 || i >= reward.units.Count)
            {
                ServerHost.Log("medal of valor: no unit " + index + " in reward " + session);
                return;
            }
            _valorRewards.Remove(session);
            _addUnits(reward.units[i].uid, reward.units[i].count);
            ServerHost.Log("medal of valor: unit " + reward.units[i].uid + " x " + reward.units[i].count + " joins the army");
            heroChanged();
        }
    }
}
