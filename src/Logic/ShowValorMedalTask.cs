/*
 * Shows the valor medal form for a reward, choosing the form size from the number of units, and
 * finishes as soon as the form is opened. A static flag shared by all instances can hold these
 * tasks back.
 */
using System;
using Gui;
using Protocol;
using UnityEngine;
using Common;

using Loot;
using Resources = UnityEngine.Object;
using SharedTypes;

namespace Logic {
    class ShowValorMedalTask : AdventureTask {

        /// <summary>
        /// Starts true; while it is false, canHandle refuses every valor medal task.
        /// </summary>
        public static bool canShow = true;

        private ValorMedalReward _data;
        private CountLimitPair _valorInfo;
        private int _sessionId;

        public ShowValorMedalTask(ValorMedalReward data, CountLimitPair valorInfo, int sessionId) {
            _data = data;
            _valorInfo = valorInfo;
            _sessionId = sessionId;
        }

        protected static bool _executing { get; set; }

        public override bool isExecuting {
            get {
                return _executing;
            }
            set {
                _executing = value;
            }
        }

        public override bool canHandle() {
            if (!base.canHandle()) {
                return false;
            }

            return canShow;
        }

        public override bool handleTask() {

            if (base.handleTask()) {
                return true;
            }

            ValorMedalForm.Mode mode = ValorMedalForm.Mode.Small;
            // More than two units selects the large layout: 3 units give Large, while 2 units, an
            // empty list or a null list give Small.
            if (_data.units != null && _data.units.Count > 2) {
                mode = ValorMedalForm.Mode.Large;
            }
            ValorMedalForm.Show(mode, _data, _valorInfo, _sessionId);

            return true;
        }
    }
}
