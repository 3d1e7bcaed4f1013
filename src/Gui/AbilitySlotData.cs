/*
 * Holds one ability button slot: its widget, its ability and the ability's current processor data,
 * and turns button states into widget flags. SetState first clears the widget with ResetState,
 * then sets the flag for the requested state and refreshes the shot count from the ability. The
 * constructor sends the widget tooltip's context lookups through a DigitsFormat that wraps
 * OnContextParam. OnContextParam answers the cooldown and hotkey keys itself and passes any other
 * key to Helper with the current ability data. Reset hides the widget and clears the ability and
 * the data.
 */
using System;
using System.Collections.Generic;
using Common;
using Battle;

namespace Gui
{
    public class AbilitySlotData
    {
        public AbilitySlotData(AbilityWidget theWidget)
        {
            mWidget = theWidget;
            mData = null;

			// 在控件创建的时候，去绑定BtnTips控件通过上下文去获得计时技能冷却的接口
            DigitsFormat formater = new DigitsFormat(new ContextKeyResolver(OnContextParam));
            // The tooltip's context resolver is the formatter's handler, which was built around
            // this slot's OnContextParam.
            mWidget.ToolTip.Context = new ContextKeyResolver(formater.OnContextParam);
        }

        //  属性操作

        // 技能
		public RPG.AbilityBase Ability
		{
            get { return mAbility; }
            set { mAbility = value; }
		}

		public AbilityWidget Widget
		{
		    get { return mWidget; }
            set { mWidget = value; }
		}

		public AbilityProcessor.CurrData Data
		{
		    get { return mData; }
            set { mData = value; }
		}

        //  外部接口函数
        public void ResetState()
        {
            if ( mWidget == null )
            {
                return;
            }

            this.Widget.Visible = true;
            mWidget.Enabled = true;
            mWidget.Frozen = false;
            mWidget.Pressed = false;
            mWidget.WeakFrozen = false;
            mWidget.ShotCount = Int32.MaxValue;
        }

        /// <summary>
        /// ResetState sets Visible to true, so the widget must be hidden after that call, not
        /// before it.
        /// </summary>
        public void Reset()
        {
            ResetState();

            if( mWidget != null )
            {
                this.Widget.Visible = false;
            }
            Ability = null;
            mData = null;
        }

		public bool SetState(AbilityBtnState theState)
		{
            // Values outside Active up to MAX_VAL, or a missing widget, return false and leave
            // the widget untouched.
            if (theState < AbilityBtnState.Active || theState >= AbilityBtnState.MAX_VAL || mWidget == null)
            {
                return false;
            }

            // 除了断开连接之外，都需要重置；防止控件状态紊乱
            ResetState();

			// 按钮状态
            switch (theState)
            {
                // 设置按钮状态
                case AbilityBtnState.Active:    mWidget.Pressed = true; break;
                case AbilityBtnState.Cooldown:
                    mWidget.Frozen = true;
                    // The frozen fraction is the remaining steps divided by the total cooldown, so
                    // 3 of 10 gives 0.3. Without data it falls back to 1.
                    mWidget.FrozenValue = mData != null ? ((float)mData.cooldownData.remainStep / (float)mData.cooldownData.allCooldownTime) : 1f;
                    break;
                case AbilityBtnState.DisableNotTarget:   mWidget.WeakFrozen = true; break;
                case AbilityBtnState.DisableFreez:
                    mWidget.Enabled = false;
                    break;
            }

			// 技能释放完之后 次数的显示
            int shotCount = Int32.MaxValue;
            if ( mAbility != null )
			{
				shotCount = mAbility.shotCount;
			}

			mWidget.ShotCount = shotCount;

            return true;
		}

        public void OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
			// An earlier resolver already answered this key, so the value is left unchanged.
			if (theResult)
			{
				return;
			}

			switch(theName)
			{
				case "cooldown_remain_step": theValue = (mData != null && mData.cooldownData != null ? (mData.cooldownData.remainStep) : 0).ToString();theResult = true;
				break;
				case "hotkey_info":
					// A hotkey text is produced only for slot indexes above zero.
					if (mWidget != null && 0 < mWidget.slotIndex)
					{
						theValue = Common.TextManager.Singleton.ParseAndFormat("UnitAbilityHotkeyInfo_Tablets", "UnitAbilityHotkey_Ability" + mWidget.slotIndex);
						theResult = true;
					}
				break;
			}

            // Keys not handled above go to Helper, and only when processor data is present.
            if (!theResult && mData != null)
                Helper.GetAbilityContextParam(mData.ability, theName, ref theValue, ref theResult);
        }

		//  成员变量
		protected RPG.AbilityBase mAbility;
		protected AbilityWidget mWidget;
		protected AbilityProcessor.CurrData mData;
        private static Dictionary<string, int> api;
    }
}
