/*
 * Animates a clan's points and level on a thin progress bar with a level label and a points text,
 * stepping the bar one level at a time when points change. Each frame, OnUpdate syncs the
 * session's clan description, advances the bar only once its previous animation has finished, and
 * then rewrites the texts. _currentPointsValue and _currentLevel hold what is shown, which can
 * trail the real clan points until every step has played out.
 */
namespace Gui
{
    using Logic;

    using System;

    using UnityEngine;

    public sealed class ClanAnimatedProgressThinnedWidget : CustomWidget
    {
        public const string TypeName = "clanAnimatedProgressThinned";
        /// <summary>
        /// Captured once at construction; OnUpdate does nothing while it is null.
        /// </summary>
        protected LogicSession _session = GameCore.getSession();

        protected SharedTypes.ClanDescription _clanDescription;
        /// <summary>
        /// Points currently shown, which trail _clanDescription.points while steps remain; 0 when
        /// there is no clan.
        /// </summary>
        protected long _currentPointsValue;
        protected uint _currentLevel;

        /// <summary>
        /// Returns 1 when the table has no entry for the level, and callers treat 1 as "there is no
        /// such level".
        /// </summary>
        protected long _getLevelMinPoints(uint level)
        {
            SharedTypes.ClanLevelTable.Entry dataByLevel =
                _session.baseCoefficients.clanLevelTable.getDataByLevel(level);
            if (dataByLevel != null)
            {
                return dataByLevel.minPoints;
            }
            return 1;
        }

        /// <summary>
        /// Fraction of the level's range covered by the shown points. For example, with level min
        /// 100, next min 300 and 200 shown points: (200 - 100) / (300 - 100) = 0.5.
        /// </summary>
        private float _getProgressBarValue(uint level)
        {
            long minPoints = _getLevelMinPoints(level);
            long maxPoints = _getLevelMinPoints(level + 1);
            // The last level has no next entry, so its bar is shown full.
            if (maxPoints == 1)
            {
                return 1.0f;
            }
            float value = Convert.ToSingle(_currentPointsValue - minPoints) / Convert.ToSingle(maxPoints - minPoints);
            return value;
        }

        /// <summary>
        /// The first clan description seeds the points, level and bar through ResetValue. A later
        /// change from one clan description to another only swaps the reference, so
        /// _updateProgressBar steps from the old shown points toward the new total.
        /// </summary>
        protected void _updateClanDescription()
        {
            if (_clanDescription != _session.playerData.clanDescription)
            {
                if (_session.playerData.clanDescription == null)
                {
                    _currentPointsValue = 0;
                    _currentLevel = 0;
                }
                else if (_clanDescription == null)
                {
                    _currentPointsValue = _session.playerData.clanDescription.points;
                    _currentLevel = _session.baseCoefficients.clanLevelTable.getLevelByPoints(_currentPointsValue);
                    _progress.ResetValue(_getProgressBarValue(_currentLevel));
                }
                _clanDescription = _session.playerData.clanDescription;
            }
        }

        /// <summary>
        /// Called only while the bar is idle. Each call moves at most one level, so a gain from 150
        /// points at level 2 (min 100, next 300) to 350 at level 3 (next 600) first fills the bar
        /// and shows 300. On the next idle call the bar restarts at 0 on level 3 and sets (350 -
        /// 300) / (600 - 300), about 0.17.
        /// </summary>
        protected void _updateProgressBar()
        {
            // A full bar below the last level means one level was crossed: restart empty at the
            // next level.
            if (_progress.Value == 1.0f && _getLevelMinPoints(_currentLevel + 1) != 1)
            {
                _progress.ResetValue(0.0f);
                ++_currentLevel;
            }
            else if (_progress.Value == 0.0f && _currentPointsValue != 0 && _currentPointsValue > _clanDescription.points)
            {
                _progress.ResetValue(1.0f);
                --_currentLevel;
            }

            if (_currentPointsValue != _clanDescription.points)
            {
                uint updatedLevel = _session.baseCoefficients.clanLevelTable.getLevelByPoints(_clanDescription.points);

                if (_currentLevel == updatedLevel)
                {
                    _currentPointsValue = _clanDescription.points;
                    _progress.SetValue(_getProgressBarValue(updatedLevel));
                }
                else if (_currentLevel < updatedLevel)
                {
                    _progress.SetValue(1.0f);
                    _currentPointsValue = _getLevelMinPoints(_currentLevel + 1);
                }
                else if (_currentLevel > updatedLevel)
                {
                    _progress.SetValue(0.0f);
                    _currentPointsValue = _getLevelMinPoints(_currentLevel);
                }
                // The end effect is shown only on the step that reaches the real point total.
                _progress.ShowEndEffect = (_currentPointsValue == _clanDescription.points);
            }
        }

        /// <summary>
        /// On the last level, where the next level's min comes back as 1, the range is taken from
        /// the previous level's width and the full width is added to the shown value. For example,
        /// with mins 600 and 1000 and 1200 points this prints 600 of 400.
        /// </summary>
        protected void _updateTextOutput()
        {
            _level.Format(_currentLevel);
            long minPoints = _getLevelMinPoints(_currentLevel);
            long maxPoints = _getLevelMinPoints(_currentLevel + 1);
            long maxValue = 0;
            if (maxPoints == 1)
            {
                maxValue = (minPoints - _getLevelMinPoints(_currentLevel - 1));
            }
            else
            {
                maxValue = (maxPoints - minPoints);
            }
            long currentValue = 0;
            if (isAnimated())
            {
                // While animating, the number is derived from the bar's fill so the text moves
                // with the bar.
                _progressText.Format((long)(_progress.Value * maxValue), maxValue);
            }
            else
            {
                currentValue = _currentPointsValue - minPoints;
                if (maxPoints == 1)
                    currentValue += maxValue;
                _progressText.Format(currentValue, maxValue);
            }
        }

        public ClanAnimatedProgressThinnedWidget()
        {
            Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        [BindWidget("level")]
        protected RichTextWidget _level;

        [BindWidget("progressText")]
        protected RichTextWidget _progressText;

        [BindWidget("progressBar")]
        protected AnimatedProgressThinnedWidget _progress;

        /// <summary>
        /// The order matters: the description must be synced before the null check, and the bar is
        /// stepped before the text reads the level and points.
        /// </summary>
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            if (_session == null)
            {
                return;
            }
            _updateClanDescription();

            if (_clanDescription == null)
            {
                return;
            }

            if (!_progress.isAnimated())
            {
                _updateProgressBar();
            }

            _updateTextOutput();
        }

        /// <summary>
        /// True while the bar is moving or while the shown points have not yet reached the clan's
        /// total.
        /// </summary>
        public bool isAnimated()
        {
            return _progress.isAnimated() || !(_currentPointsValue == _clanDescription.points);
        }
    }
}
