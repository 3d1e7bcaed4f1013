/*
 * Runs the window for upgrading a single spell. setUpgradeData fills the name, icons, level,
 * parameter text, cost, required level and a row of stars from UpgradeSpellManager data and the
 * hero's upgrade list. The upgrade button deducts money locally, sends upgradeSpellRequest, sets
 * the static lock and starts a VisualProcessUpgrade. The server reply reaches the static
 * upgradeSpellAnswer, which clears the lock and updates the hero description. The display is then
 * refreshed either by upgradeSpellAnswer, if the effect is already done, or by
 * _onEndPlayEffectUpgrade, if the lock is already clear.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.Logger;
using Geom2d;
using Loot;
using RPG;
using SharedTypes;
using Logic;

namespace Gui
{
    public class UpgradeSpellForm : Form
    {
        public const string TypeName = "UpgradeSpellForm";
        /// <summary>
        /// Highest number of stars shown. It sizes _starsImg and bounds the star indices that are
        /// bound and drawn.
        /// </summary>
        public const int maxUpgradeLvl = 5;
        /// <summary>
        /// Children named with this prefix plus an index, star_0 to star_4, are collected by
        /// OnBindWidget.
        /// </summary>
        const string _starsName = "star_";

		private static readonly Logger _log = Logger.@get(typeof(UpgradeSpellForm));

		/// <summary>
		/// Set by Show and cleared in OnDeactivate; static members reach the open instance through
		/// it.
		/// </summary>
		private static UpgradeSpellForm _form = null;
		public static UpgradeSpellForm form
		{
			get
			{
				return UpgradeSpellForm._form;
			}
		} // form

        /// <summary>
        /// True from sending an upgrade request until upgradeSpellAnswer runs. Being static, it
        /// outlasts a closed form, so a form reopened in that time gets a disabled button and a
        /// replayed effect from setUpgradeData.
        /// </summary>
        private static bool _lock = false;
        public static bool isShow
		{
			get
			{
				return (null != UpgradeSpellForm.form);
			}
		} // isShow

        public static bool isLock
        {
            get { return UpgradeSpellForm._lock; }
        }

		#region Bind Widget
		[BindWidget("globalCloseBtn")]
		ButtonWidget	_closeBtn;
		[BindWidget("upgrade_btn")]		
		ButtonWidget	_upgradeBtn;

		[BindWidget("spell_name")]
		RichTextWidget _spellNameTxt;
		[BindWidget("upgrade_level")]		
		RichTextWidget _spellLevelTxt;
		[BindWidget("upgrade_param")]		
		RichTextWidget	_spellDescTxt;
		[BindWidget("upgrade_cost")]		
		RichTextWidget	_spellCostTxt;
		[BindWidget("access_level")]		
		RichTextWidget	_spellAccessLvlTxt;

        [BindWidget("left_scroll")]
        ImageWidget _leftScrollImg;
        [BindWidget("right_scroll")]
        ImageWidget _rightScrollImg;

        [BindWidget("stars")]
        Widget _starsWidget;
		#endregion

        private VisualProcessUpgrade _effectUpgrade;

		private Logic.LogicSession	_session;
        /// <summary>
        /// Indexed by star number minus one; filled by OnBindWidget and laid out by _setStars.
        /// </summary>
        UpgradeSpellStarWidget[] _starsImg = new UpgradeSpellStarWidget[maxUpgradeLvl];

		/// <summary>
		/// uint.MaxValue marks that no spell is loaded; _reset restores it and setUpgradeData
		/// refuses it.
		/// </summary>
		uint _upgradeAbilityId = uint.MaxValue;
		/// <summary>
		/// Cost of the next level in game money, compared with the hero's balance before a request
		/// is sent.
		/// </summary>
		long _upgradeCost;

		public IBlinker upgradeBlinker { get { return _upgradeBtn; } }

		public UpgradeSpellForm() 
		{
            // Reset runs only for this exact type, not for derived forms.
            if(this.GetType()==typeof(UpgradeSpellForm))
                Reset();

            //Инициализация настроек эффекта
            _effectUpgrade = new VisualProcessUpgrade(_onEndPlayEffectUpgrade);
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);
            // For a child named star_3 the suffix "3" gives index 3. Indices outside 0 to
            // maxUpgradeLvl - 1 are ignored, and a child of another type is stored as null by the
            // as cast.
            if (theChild.Name.StartsWith(_starsName))
            {
                string strNum = theChild.Name.Substring(_starsName.Length);
                if (!string.IsNullOrEmpty(strNum))
                {
                    int num = System.Convert.ToInt32(strNum);
                    if (num >= 0 && num < maxUpgradeLvl)
                    {
                        _starsImg[num] = theChild as UpgradeSpellStarWidget;
                    }
                }
            }
            
            // The two particle emitters are handed to the effect object by name, and the effect
            // needs both of them once it runs.
            if(theChild.Name == "effect_process")
                _effectUpgrade.effectProcess = theChild as ParticleEmitterWidget;

            if (theChild.Name == "effect_final")
                _effectUpgrade.effectFinal = theChild as ParticleEmitterWidget;
        }

		public override void OnActivate()
		{
			base.OnActivate();

			// Every activation clears the previous spell's data and re-reads the session.
			_reset();
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();

			UpgradeSpellForm._form = null;
		}

		public static UpgradeSpellForm Show()
		{
			// An open instance is closed first, so only one form exists at a time.
			if (UpgradeSpellForm.isShow)
			{
				UpgradeSpellForm.Close();
			}

            UpgradeSpellForm form = Manager.Singleton.ActivateForm(UpgradeSpellForm.TypeName, true) as UpgradeSpellForm;
            UpgradeSpellForm._form = form;
            Goto.GotoManager.instance.onShowUpgradeSpellForm(form);

            return form;
		} // Show()

		public static void Close()
		{
			// Deactivates by type name; OnDeactivate then clears _form.
			Manager.Singleton.DeactivateForm(UpgradeSpellForm.TypeName);
		} // Close()

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			switch (theEvent)
			{
				case ButtonEvent.Click:
					{
						if (theButton == _closeBtn)
						{
							UpgradeSpellForm.Close();
						}
                        else if (theButton.Name == "upgrade_btn" && !UpgradeSpellForm.isLock && _upgradeBtn.Enabled && (_session != null) && (_session.serverLocation != null))
						{
							// The cost is compared with the hero's money. For example, a cost of
							// 500 against a balance of 400 opens the money shop instead.
							if (this._upgradeCost <= _session.playerData.description.GetMoney(MoneyType.Money))
							{
								// The lock and the disabled buttons keep a second request from
								// going out before the answer. Money is taken from the local
								// balance before the server replies.
								UpgradeSpellForm._lock = true;
								_upgradeBtn.Enabled = false;
								_session.playerData.description.AddMoney(MoneyType.Money, -this._upgradeCost, false);
							
								_session.serverLocation.upgradeSpellRequest(this._upgradeAbilityId);
                                _closeBtn.Enabled = false;
                                _effectUpgrade.start();
							}
							else
							{
                                GameMoneyMinishopForm.show();
							}
						}

						break;
					} // case ButtonEvent.Click
			} // switch (theEvent)
		} // OnButtonEvent()

        public void setUpgradeData(uint abilityId, string imageId, string abilityName)
        {
            if (abilityId == uint.MaxValue)
            {
                _log.Error("try set invalid 'abilityId'");
                return;
            }

            // Вывод информации о прокачке
            bool cmdRes = this._fillCommonData(abilityId, imageId, abilityName);
            if (!cmdRes)
            {
                // При ошибке заполнения данных закрываем форму
                UpgradeSpellForm.Close();
                return;
            }
            
            // Проверка условий, классов, денег и т.д.
            if (UpgradeSpellForm.isLock)
            {
                this._upgradeBtn.Enabled = false;
                _effectUpgrade.start();
            }
            else if (!UpgradeSpellDataList.isCanNextUpgrade(this._session.playerData.description, abilityId, false, null))
            {
                this._upgradeBtn.Enabled = false;
            }
            else
            {
                this._upgradeBtn.Enabled = true;
            }
        }  // setUpgradeData()

        /// <summary>
        /// Handles the server reply for a spell upgrade. Only the low byte of result is tested, and
        /// a value of 1 counts as success.
        /// </summary>
        public static void upgradeSpellAnswer(int result, uint abilityId, uint level)
        {
            // The lock is cleared first, so the refresh below and _onEndPlayEffectUpgrade see the
            // form as unlocked.
            UpgradeSpellForm._lock = false;
            if (1 == (byte)result)
            {
                UpgradeSpellForm._updateHeroDescription(abilityId, level);
                Goto.GotoManager.instance.onUpgradeSpell();

                SpellbookForm.upgradeSpell(abilityId, level);

                // т.к. во время апаргейды, мы сами запретили изменения формы, то нам надо самим выполнить завершение эффекта
                if (UpgradeSpellForm.isShow && UpgradeSpellForm.form._upgradeAbilityId == abilityId && !UpgradeSpellForm.form._effectUpgrade.isPlay)
                {
                    string iconSpell = UpgradeSpellForm.form._leftScrollImg.ImageId;
                    string nameSpell = UpgradeSpellForm.form._spellNameTxt.TextId;
                    UpgradeSpellForm.form._reset();
                    UpgradeSpellForm.form.setUpgradeData(abilityId, iconSpell, nameSpell);
                }
            }
            else
            {
                // A failed answer closes the form only when the form shows the same spell.
                if (UpgradeSpellForm.isShow && UpgradeSpellForm.form._upgradeAbilityId == abilityId)
                {
                    UpgradeSpellForm.Close();
                }
            }
        }  // upgradeSpellAnswer()

        /// <summary>
        /// Сброс всех данных формы к дефолтным
        /// </summary>
        private void _reset()
        {
            // Restores defaults for a fresh spell: no ability id, zero cost, close enabled and
            // upgrade disabled. The session is re-read here, and _fillCommonData and the click
            // handler depend on it.
            this._upgradeAbilityId = uint.MaxValue;
            this.setUpgradeCost(0);

            this._session = GameCore.getSession();
            this._closeBtn.Enabled = true;
            this._upgradeBtn.Enabled = false;
            this._spellNameTxt.Text = string.Empty;
            this._spellLevelTxt.Format("0");
            this._spellDescTxt.Text = string.Empty;
            this._spellCostTxt.Format("0");
            this._spellAccessLvlTxt.Format("0");
        }  // _reset()

        /// <summary>
        /// Returns false, with the upgrade button disabled, when session data is missing, the
        /// ability is unknown, the spell is already at its top level, or the next level's data is
        /// missing. For example, realUpgradeLevel 2 and newUpgradeLevel 5 show level 3, read the
        /// level 3 cost and parameters, and draw five stars with the big one in third place.
        /// </summary>
        private bool _fillCommonData(uint abilityId, string imageId, string abilityName)
        {
            if (this._session == null || this._session.playerData == null || this._session.playerData.description == null)
            {
                this._upgradeBtn.Enabled = false;
                return false;
            }

            this._upgradeAbilityId = abilityId;

            // выставим параметры прокачиваемого спелла
            this._spellNameTxt.TextId = abilityName;
            this._leftScrollImg.ImageId = imageId;
            this._rightScrollImg.ImageId = imageId;

            SharedTypes.UpgradeSpellDataList uSpells = this._session.playerData.description.listUpgradeSpells;

            // уровень прокачки и максимальный уровень прокачки для переданного спелла
            uint realUpgradeLevel;
            uint newUpgradeLevel;
            AbilityBase aBase = UpgradeSpellManager.getInstanceAbilityByUpgradeData(this._upgradeAbilityId, uSpells, out realUpgradeLevel, out newUpgradeLevel, uint.MaxValue);
            if (null == aBase)
            {
                this._upgradeBtn.Enabled = false;
                return false;
            }
            // проверим результат
            if (realUpgradeLevel >= newUpgradeLevel)
            {
                this._upgradeBtn.Enabled = false;
                return false;
            }

            // Вывод уровня 
            this._spellLevelTxt.Format(realUpgradeLevel + 1);

            // Информация по прокачке
            RPG.UpgradeSpellData cUpgradeSpellData = UpgradeSpellManager.getDataForAbility(this._upgradeAbilityId);
            if (cUpgradeSpellData == null)
            {
                _log.Error("try get 'UpgradeSpellData' for unknown abilityId={0}", this._upgradeAbilityId);
                this._upgradeBtn.Enabled = false;
                return false;
            }
            // и данные для следующего уровня
            RPG.UpgradeSpellData.OneLevel cUpgradeSpellData_onLevel = cUpgradeSpellData.getUpgradeDataByLevel(realUpgradeLevel + 1);
            if (cUpgradeSpellData_onLevel == null)
            {
                _log.Error("try get 'UpgradeSpellData.OneLevel' for abilityId={0}, upgradeLevel={1}", this._upgradeAbilityId, realUpgradeLevel + 1);
                this._upgradeBtn.Enabled = false;
                return false;
            }

            this._spellDescTxt.Text = getUpgradeParamDescr(cUpgradeSpellData_onLevel);
            this._spellCostTxt.Format(cUpgradeSpellData_onLevel.cost);
            this.setUpgradeCost((long)cUpgradeSpellData_onLevel.cost);
            this._spellAccessLvlTxt.Format(cUpgradeSpellData_onLevel.minLevel);

            // Вывод звездочек с уровнями
            this._setStars(realUpgradeLevel + 1, newUpgradeLevel, cUpgradeSpellData);

            return true;
        }  // _fillCommonData()

        /// <summary>
        /// Lays out the stars centred in _starsWidget. All stars are hidden first, then the
        /// arguments are checked: bigStarPos must be 1 to maxStars, and maxStars 1 to
        /// maxUpgradeLvl. Stars before bigStarPos are marked complete, the one at bigStarPos is the
        /// larger current star, and later ones are pending.
        /// </summary>
        private void _setStars(uint bigStarPos, uint maxStars, RPG.UpgradeSpellData usd)
        {
            uint pcLevel = GameCore.getSession().playerData.description.level;
            for (int i = 0; i < maxUpgradeLvl; ++i)
            {
                _starsImg[i].Visible = false;
            }

            if (bigStarPos <= 0 || bigStarPos > maxStars || maxStars <= 0 || maxStars > maxUpgradeLvl)
            {
                _log.Error("bigStarPos={0}, maxStars={1}, maxUpgradeLvl={2}", bigStarPos, maxStars, Gui.UpgradeSpellForm.maxUpgradeLvl);
                return;
            }

            Vector starsCenter = _starsWidget.LocalRect.Center;
            // With 5 stars the width is 4 * 32 + 42 = 170, so x starts 85 left of the centre. Each
            // placed star then advances x by its own width.
            int starSize = ((int)maxStars - 1) * 32 + 42;
            int x = starsCenter.X - starSize / 2;

            int y_small = starsCenter.Y - 15;
            // The big star sits 4 units higher than the small ones.
            int y_big = starsCenter.Y - 19;

            for (int i = 1; i <= maxStars; ++i)
            {
                UpgradeSpellStarWidget star = _starsImg[i - 1];
                RPG.UpgradeSpellData.OneLevel usdol = usd.getUpgradeDataByLevel((uint)i);
                if (i < bigStarPos)
                {
                    star.setStar(false, true, usdol, "USDS_Tool_AlreadyComplete");
                    star.Position = new Vector(x, y_small);
                    star.Visible = true;
                    x += star.Width;
                }
                else if (i == bigStarPos)
                {
                    // The current level is available only when the hero level reaches its
                    // minLevel. For example, a hero at level 12 against minLevel 15 is not
                    // available.
                    bool isAvailable = usdol.minLevel <= pcLevel;
                    star.setStar(true, isAvailable, usdol, isAvailable ? "USDS_Tool_Curr_Available" : "USDS_Tool_Curr_NotAvailable");
                    star.Position = new Vector(x, y_big);
                    star.Visible = true;
                    x += star.Width;
                }
                else
                {
                    star.setStar(false, false, usdol, "USDS_Tool_NotComplete");
                    star.Position = new Vector(x, y_small);
                    star.Visible = true;
                    x += star.Width;
                }
            }
        }  // _setStars()

        /// <summary>
        /// Formats each upgrade parameter with the US_SpellUpgradeDescr text and joins the lines
        /// with &lt;br&gt;, so lines a and b give a&lt;br&gt;b. Null or empty data yields an empty
        /// string.
        /// </summary>
        public static string getUpgradeParamDescr(RPG.UpgradeSpellData.OneLevel data)
        {
            if (data == null || data.listParams == null || data.listParams.Count == 0)
            {
                return string.Empty;
            }

            // вывод информации о прокачке
            List<string> dataAsList = UpgradeAbilityManager.getUpgradeParamDescr(data.listParams,
                (sign, value, name) =>
                {
                    return TextManager.Singleton.ParseAndFormat("US_SpellUpgradeDescr", sign, value, name);
                });

            if (dataAsList == null || dataAsList.Count == 0)
            {
                return string.Empty;
            }

            bool firstLine = true;
            string result = string.Empty;
            dataAsList.ForEach((d) =>
            {
                if (firstLine)
                {
                    firstLine = false;
                }
                else
                {
                    result += "<br>";
                }

                result += d;
            });

            return result;
        }

        #region Для работы эффектов

        /// <summary>
        /// Обновляет данные о прокачке в описании героя
        /// </summary>
        private static void _updateHeroDescription(uint abilityId, uint level)
        {
            Logic.LogicSession session = GameCore.getSession();

            // Applies the confirmed level to the local hero data. A missing upgrade list or inner
            // list is created before the lookup.
            if (session != null && session.playerData != null && session.playerData.description != null)
            {
                HeroDescription hDescr = session.playerData.description;

                if (hDescr.listUpgradeSpells == null)
                {
                    hDescr.listUpgradeSpells = new UpgradeSpellDataList();
                }
                else if (hDescr.listUpgradeSpells.listUpgrade == null)
                {
                    hDescr.listUpgradeSpells.listUpgrade = new List<SharedTypes.UpgradeSpellData>(1);
                }

                // What happens depends on the stored entry. A missing entry is created only for
                // level 1. An equal level is a repeated answer and changes nothing. A level one
                // above is an increment, for example 2 to 3. Any other jump, such as 2 to 4, logs
                // an error and closes the form.
                SharedTypes.UpgradeSpellData uItem = SharedTypes.UpgradeSpellData.findUpgradeByAbilityId(hDescr.listUpgradeSpells.listUpgrade, abilityId);

                if (uItem == null)
                {
                    if (level == 1)  // если нет спелла надо добавить по правилам
                    {
                        // создаем новый и добавляем
                        uItem = new SharedTypes.UpgradeSpellData();

                        uItem.abilityId = abilityId;
                        uItem.level = level;
                        hDescr.listUpgradeSpells.listUpgrade.Add(uItem);
                    }
                    else
                    {
                        _log.Error("new upgrade level should be equal 1, spellAbilityId={0}", abilityId);
                        UpgradeSpellForm.Close();
                    }
                }
                else if (uItem.level == level)
                {
                }
                else if (uItem.level + 1 == level)
                {
                    uItem.level += 1;
                }
                else
                {
                    _log.Error("increment upgrade level more than 1, spellAbilityId={0}", abilityId);
                    UpgradeSpellForm.Close();
                }
            }            
        }  // _updateHeroDescription()

        /// <summary>
        /// Завершена прокачка спелла визуальным эффектом.
        /// Перезаказ информации о прокачке для отображения нового прогресса
        /// </summary>
        private void _onEndPlayEffectUpgrade()
        {
            // While the request is still unanswered nothing is refreshed; upgradeSpellAnswer
            // reloads the form instead once the effect has stopped playing.
            if (!UpgradeSpellForm.isLock)
            {
                // The icon, name and ability id are saved before _reset clears them, then fed back
                // into setUpgradeData.
                string iconSpell = UpgradeSpellForm.form._leftScrollImg.ImageId;
                string nameSpell = UpgradeSpellForm.form._spellNameTxt.TextId;
                uint ability = this._upgradeAbilityId;

                this._reset();
                this.setUpgradeData(ability, iconSpell, nameSpell);
            }
        }
        #endregion

        //-------------------------------------------------------------------------------
        public void setUpgradeCost(long value)
        {
            // Stores the cost and shows it as a formatted money string; the value is cast to uint
            // for formatting.
            _upgradeCost = value;
            if (_spellCostTxt != null)
            {
                _spellCostTxt.Format("UCF_MoneyImageName", Helper.GetFormattedMoneyString((uint)_upgradeCost));
            }
        }  // setUpgradeCost()
    }  // class UpgradeSpellForm
}
