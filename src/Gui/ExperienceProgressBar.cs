/*
 * Shows experience toward the next level as an animated bar, a text and a level label. Target
 * values are kept in static fields shared by all instances and set by updateExperienceProgress; a
 * new instance copies them in Reset. While the world is visible, each update moves the shown
 * values toward the targets and lets the bar animation finish before switching level. Each update
 * also refreshes the tooltip.
 */
using System;
using Common;
using Gui;
using UnityEngine;

namespace Gui
{
	
	/// <summary>
	/// Виджет, который отображает прогрессбар получения опыта.
	/// Горизонтальная полоска заполняемая с лева на право. Опыт только увеличивается и прогессбар тоже.
	/// </summary>
	public class ExperienceProgressBar : CustomWidget
	{
		public const string TypeName = "experienceProgressBar";

		/// <summary>
		/// A value of -1 means no data has arrived yet.
		/// </summary>
		private static int _nextExp = -1;
		private static int _nextNeedExp = -1;
		private static int _nextLevel = -1;

		[BindWidget("showExperienceProgress")]
		protected AnimatedProgressWidget _experienceProgress = null;

		[BindWidget("showExperienceProgressButton")]
		protected HintAreaWidget _invisibleShowExperienceProgressButton = null;

		[BindWidget("showExperienceProgressText")]
		protected RichTextWidget _txtShowExperienceProgress = null;

		[BindWidget("currentLevel")]
		protected ButtonWidget _currentLevel = null;

		private int _exp = -1;
		private int _needExp = -1;
		private int _level = -1;

		/// <summary>
		/// Создает экземпляр класса
		/// </summary>
		public ExperienceProgressBar()
		{
			if (GetType() == typeof(ExperienceProgressBar)) {
				Reset();
			}
		}

		public override string GetTypeName() {
			return TypeName;
		}

		public override void Reset() {
			base.Reset();
			_exp = _nextExp;
			_level = _nextLevel;
			_needExp = _nextNeedExp;
		}

		public override void OnAddedToParent() {
			base.OnAddedToParent();
			// The bar is set here only when a positive requirement is known.
			if (_needExp > 0)
				setProgressExp(_exp);
			_txtShowExperienceProgress.Format(_exp, _needExp);
			_currentLevel.Text = _level.ToString();
		}

		public override void OnUpdate(float theDelta) {
			base.OnUpdate(theDelta);

			//Определяем, что на экране открыта карта
			if (WorldVisible) {
				if (_exp != _nextExp || _level != _nextLevel) {

					if (_experienceProgress.isAnimated()) {
						// While the bar animates, the shown experience follows it: for example,
						// needExp 200 and a bar value of 0.25 show 50.
						_exp = (int)(_needExp * _experienceProgress.Value);

					} else if (_level != _nextLevel) {
						if (_level != -1) {
							// After a level-up the bar restarts from 0, and after a level drop it
							// restarts from 1. It then moves to the new ratio.
							_experienceProgress.ResetValue(_level < _nextLevel ? 0 : 1);
							_needExp = _nextNeedExp;
							setProgressExp(_nextExp);
						}
						_level = _nextLevel;
						_needExp = _nextNeedExp;
						if (_currentLevel != null)
							_currentLevel.Text = _level.ToString();

					} else {
						_exp = _nextExp;
					}

					if (_txtShowExperienceProgress != null) {
						_txtShowExperienceProgress.Format(_exp, _needExp);
					}
			}
			}

			if (_invisibleShowExperienceProgressButton != null) {
				string TOOLTIP_TEXT = String.Empty;
				// Below level 40 the tooltip shows the next level and the remaining experience,
				// clamped at zero; otherwise it shows the max-level text.
				if (_level < 40) {
					TOOLTIP_TEXT = TextManager.Singleton.ParseAndFormat("BAR_Exp", Math.Max(0, _needExp - _exp), _level + 1);
				}
				else {
					TOOLTIP_TEXT = TextManager.Singleton.GetText("BAR_Exp_Max");
				}

				_invisibleShowExperienceProgressButton.ToolTip.Text = TOOLTIP_TEXT;
			}
		}

		/// <summary>
		/// Обновляет данные о полученном опыте.
		/// </summary>
		/// <param name="exp">Текущие очки опыта</param>
		/// <param name="level">Уровень</param>
		/// <param name="needExp">Необходимый опыт для следующего уровня</param>
		public void updateExperienceProgress(uint exp, uint level, uint needExp) {
			_nextExp = (int)exp;
			_nextNeedExp = (int)needExp;
			_nextLevel = (int)level;
			if (_level == -1) {
				_needExp = _nextNeedExp;
				setProgressExp(_nextExp);
			}
			else if (_nextLevel > _level) {
				_experienceProgress.Value = 1.0f;
				_experienceProgress.ShowEndEffect = false;
			}
			else if (_nextLevel < _level) {
				_experienceProgress.Value = 0;
				_experienceProgress.ShowEndEffect = false;
			}
			else {
				_needExp = _nextNeedExp;
				setProgressExp(_nextExp);
			}
		}

		/// <summary>
		/// Устанавливает прогрессбар на определенное значение
		/// </summary>
		/// <param name="exp">Очки опыта</param>
		protected void setProgressExp(int exp) {
			float val;

			// If the requirement is below 1, the bar is empty for exp under 1 and full otherwise.
			// Otherwise it shows the ratio: for example, 30 of 120 gives 0.25.
			if(1 > _needExp)
				val = exp < 1 ? 0f : 1f;
			else
				val = (float)(exp) / _needExp;

			_experienceProgress.Value = val;
			_experienceProgress.ShowEndEffect = true;
		}
	}

}
