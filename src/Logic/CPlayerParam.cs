using System;
using System.Collections.Generic;

namespace Logic
{
    /// <summary>
    /// A player parameter named in quest counters ("param_&lt;id&gt;", the id being an
    /// ePlayerParamType number, optionally followed by "_&lt;sub id&gt;" for grouped parameters such
    /// as PvP or Events).
    /// </summary>
    public class CPlayerParam
    {
        public ePlayerParamType type { get; private set; }
        public int subId { get; private set; }
        public string id { get; private set; }

        public CPlayerParam(string id, ePlayerParamType type, int subId)
        {
            this.id = id;
            this.type = type;
            this.subId = subId;
        }

        public string getName()
        {
            return Common.TextManager.Singleton.GetText("player_param_" + id + "_name");
        }

        /// <summary>
        /// The name of a grouped parameter together with its group, "group: name".
        /// </summary>
        public string getFullQualifiedName()
        {
            if (subId < 0)
                return getName();
            return Common.TextManager.Singleton.GetText("player_param_" + ((int)type).ToString() + "_name") + ": " + getName();
        }

        public string getImageName()
        {
            return "param_" + id + ".png";
        }
    }

    /// <summary>
    /// The session's player parameters, looked up by their counter id.
    /// </summary>
    public class CPlayerParamsContainer
    {
        private readonly Dictionary<string, CPlayerParam> _params = new Dictionary<string, CPlayerParam>();

        /// <summary>
        /// Null for an id that names no ePlayerParamType.
        /// </summary>
        public CPlayerParam parameter(string paramId)
        {
            CPlayerParam param;
            if (_params.TryGetValue(paramId, out param))
                return param;

            string[] parts = paramId.Split('_');
            int typeId;
            if (!int.TryParse(parts[0], out typeId) || typeId < 0 || typeId >= (int)ePlayerParamType.MAX_VALUE)
                return null;
            int subId = -1;
            if (parts.Length > 1 && !int.TryParse(parts[1], out subId))
                return null;

            param = new CPlayerParam(paramId, (ePlayerParamType)typeId, subId);
            _params.Add(paramId, param);
            return param;
        }
    }
}
