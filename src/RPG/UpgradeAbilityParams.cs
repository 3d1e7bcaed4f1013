/*
 * Holds the accumulated upgrade parameters of one ability instance together with the ability that
 * owns them. Param pairs an UpgradedParams kind with an int delta. addOrIncrementParams keeps at
 * most one Param per kind by summing into an existing entry, and getCopy deep-copies the list for
 * a new owner.
 */
using System.Collections.Generic;

using HashObject = System.Collections.Generic.Dictionary<string, object>;


namespace RPG
{
    #region Usings

    using HashObject = System.Collections.Generic.Dictionary<string, object>;
    #endregion

    // **************************************************************************
    // ** Abilities Upgrade Params class

    public class UpgradeAbilityParams
    {
        // **************************************************************************
        public class Param
        {
            public int value;
            /// <summary>
            /// MAX_VAL marks a parameter kind that has not been set.
            /// </summary>
            public UpgradedParams param = UpgradedParams.MAX_VAL;

            public override string ToString()
            {
                return string.Format("param={0}, value={1}", param, value);
            }

            public Param getCopy()
            {
                return new Param()
                {
                    param = this.param,
                    value = this.value
                };
            }
        }

        // **************************************************************************
        #region Constants

        #endregion

        // **************************************************************************
        #region Fields

        private AbilityBase _parent;

        #endregion

        // **************************************************************************
        #region Properties

        public List<Param> listParams { get; protected set; }

        public AbilityBase parent
        {
            get
            {
                return this._parent;
            }
        }

        #endregion

        // **************************************************************************
        #region Constructor

        public UpgradeAbilityParams(AbilityBase parent)
        {
            this.listParams = new List<Param>();
            _parent = parent;
        }


        #endregion

        // **************************************************************************
        #region Methods
        
        /// <summary>
        /// Add param to listParams, if param already exists, only inc |value|
        /// </summary>
        /// <param name="param"></param>
        internal void addOrIncrementParams(Param param)
        {
            if (null == param)
            {
                return;
            }

            // Matching is by kind only; the incoming object is copied rather than stored, so later
            // changes to it do not reach this list.
            Param findParam = this.listParams.Find(p => param.param == p.param);
            if (null == findParam)
            {
                findParam = new Param();
                findParam.param = param.param;
                findParam.value = param.value;
                this.listParams.Add(findParam);
            }
            else
            {
                // The signed value is added, so a negative delta lowers the total: 10 plus -3
                // gives 7.
                findParam.value += param.value;
            }
        }
        
        public UpgradeAbilityParams getCopy(AbilityBase newParent)
        {
            UpgradeAbilityParams result = new UpgradeAbilityParams(newParent);
            // A null list, possible through the protected setter, stays null in the copy.
            if (null == listParams)
            {
                result.listParams = null;
                return result;
            }
            int count = this.listParams.Count;
            result.listParams = new List<Param>(count);
            for (int index = 0; index < count; ++index)
            {
                // Each Param is copied so the new owner's values can change without touching this
                // instance.
                result.listParams.Add(this.listParams[index].getCopy());
            }
            return result;
        }

        #endregion Methods
    }
}
