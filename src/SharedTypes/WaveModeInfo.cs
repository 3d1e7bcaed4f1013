/*
 * A wave-mode setup made of a list of waves, null by default, and an army template id, serialized
 * in that order.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class WaveModeInfo : IDataStruct
    {
        public List<WaveData> waveList = null;
        public uint armyTemplateId = 0;

        public void serialize(ISaver saver) 
        {
            saver.Add(ref waveList);
            saver.Add(ref armyTemplateId);
        }
    }
}
