/*
 * Shows a clan's level and points on an animated progress bar, playing point changes as a sequence
 * of per-level fill or drain animations. OnUpdate first picks up the session's clan description,
 * and it moves the bar on only when no animation is running. It then refreshes the level and
 * progress texts. The shown points and level live in _currentPointsValue and _currentLevel and
 * catch up with the clan's real points one level per step.
 */
using Logic;
using System;

namespace Gui
{
    public sealed class ClanAnimatedProgressWidget : CustomWidget
    {
        public const string TypeName = "clanAnimatedProgress";
        private LogicSession _session = GameCore.getSession();
        private SharedTypes.ClanDescription _clanDescription;
        /// <summary>
        /// Displayed points; may lag the description's points while animation steps remain.
        /// </summary>
        private long _currentPointsValue;
        private uint _currentLevel;

        /// <summary>
        /// A missing table entry yields 1, which the other methods read as the marker for the level
        /// after the last one.
        /// </summary>
        private long _getLevelMinPoints(uint level)
        {
            SharedTypes.ClanLevelTable.Entry dataByLevel
                = _session.baseCoefficients.clanLevelTable.getDataByLevel(level);
            if (dataByLevel != null)
            {
                return dataByLevel.minPoints;
            }
            return 1;
        }

        /// <summary>
        /// Example: min 100, next level min 300 and 250 displayed points give (250 - 100) / 200 =
        /// 0.75.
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
        /// Only a reference change is handled. The first non-null description jumps the bar via
        /// ResetValue; switching to a different non-null description keeps the displayed points so
        /// the bar animates toward the new value.
        /// </summary>
        private void _updateClanDescription()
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
        /// Runs only when the bar is idle and advances by at most one level per call. Reaching a
        /// higher level takes a fill-to-1 call, then a reset to 0 with ++_currentLevel, then a
        /// final SetValue to the real fraction.
        /// </summary>
        private void _updateProgressBar()
        {
            // A bar filled to 1 below the last level means one level was crossed: restart empty at
            // the next level.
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
                // The end effect is enabled only when this step lands on the real total.
                _progress.ShowEndEffect = (_currentPointsValue == _clanDescription.points);
            }
        }

        /// <summary>
        /// On the last level, where the next level's min comes back as 1, the denominator is the
        /// previous level's width and the value is offset by that width, so the text reads past
        /// 100%.
        /// </summary>
        private void _updateTextOutput()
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
                // During animation the number comes from the bar's fill times the range, not from
                // the points fields.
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

        public ClanAnimatedProgressWidget()
        {
            Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        [BindWidget("level")]
        private RichTextWidget _level;

        [BindWidget("progressText")]
        private RichTextWidget _progressText;

        [BindWidget("progressBar")]
        private AnimatedProgressWidget _progress;

        /// <summary>
        /// The bar only advances once the last animation finished; texts are refreshed every frame
        /// regardless.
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
        /// True while the bar moves or while displayed points differ from the clan's real points.
        /// </summary>
        public bool isAnimated()
        {
            return _progress.isAnimated() || !(_currentPointsValue == _clanDescription.points);
        }
    }
}
