// The server stand-in's RICustomSettings: the hero's client flags (HeroDescription.clientFlags), a bit set or reset
// per call; keys as the client's proxy AI/RICustomSettings.cs sends them (0 flag type, 1 bit).
using System.Collections.Generic;

namespace GameServer
{
    public partial class CustomSettingsService : ServerEntity
    {
        public CustomSettingsService(Player player) : base(player, AI.RICustomSettings._typeId, "RICustomSettings")
        {
            on(0, "resetPlayerSettingsFlag", args => _setBit((int)args[0], (byte)args[1], false));
            on(1, "setPlayerSettingsFlag", args => _setBit((int)args[0], (byte)args[1], true));
        }

        private object _setBit(int flagType, byte bit, bool set)
        {
            uint value;
            player.hero.clientFlags.TryGetValue(flagType, out value);
            player.hero.clientFlags[flagType] = set ? value | (1u << bit) : value & ~(1u << bit);
            ServerHost.Log("client flag " + flagType + " bit " + bit + (set ? " set" : " reset"));
            return null;
        }
    }
}
