/*
 * Shows a creature's upgrade levels as a horizontal row of crown items inside a scrolling panel,
 * and animates the panel when the creature is upgraded. setData builds one crown per level and
 * jumps the scroll to the current level. incUpgrLvl starts a two-stage animation that OnUpdate
 * advances each frame. The first scroll returns to the current level at the return speed. Then the
 * crowns change state, the level is incremented, and a second scroll runs at the upgrade speed
 * before the caller's callback fires. While _scrolledData is set the widget is busy, and both
 * public methods refuse new work.
 */
using System;

using Common.Logger;
using DataStructs;

namespace Gui {
  public class RollCrownsProgressWidget 
    : CustomWidget 
  {
    public const string TypeName = "roll_crowns_progress";
    /// <summary>
    /// Names of the user attributes read by _getSettings on each rebuild. Their values replace the
    /// defaults below and fill the public image and timing properties.
    /// </summary>
    public const string shiftUserAttr = "shift";
    public const string returnSpeedUserAttr = "returnMoveSpeed";
    public const string upgrSpeedUserAttr = "upgradeMoveSpeed";
    public const string upgradedImgUserAttr = "crownImageUpgraded";
    public const string currentImgUserAttr = "crownImageCurrent";
    public const string availableImgUserAttr = "crownImageAvailable";
    public const string maxImgUserAttr = "crownImageMax";
    public const string cur2UpgrImageUserAttr = "cur2UpgrImage";
    public const string avail2curImageUserAttr = "avail2curImage";
    public const string changeUpgrFramesUserAttr = "changeUpgrFrames";
    public const string changeUpgrImgTimeUserAttr = "changeUpgrImgTime";

    #region Fields

    private static readonly Logger _log = Logger.@get(typeof(RollCrownsProgressWidget));

    /// <summary>
    /// These defaults apply only until the first _getSettings call overwrites them.
    /// </summary>
    private const int _defaultShift = 5;
    private const float _defaultReturnMoveSpeed = 150f;
    private const float _defaultUpgrMoveSpeed = 25f;

    private int _shift = _defaultShift;
    private float _returnMoveSpeed = _defaultReturnMoveSpeed;
    private float _upgrMoveSpeed = _defaultUpgrMoveSpeed;

    /// <summary>
    /// -1 means no creature has been shown yet, which forces the first setData to rebuild.
    /// Otherwise it is the number of upgrades already done, and crowns at that level or below are
    /// drawn as Upgraded.
    /// </summary>
    private int _currUpgrLvl = -1;
    private int _maxUpgrLvl = 0;
    private DataStructs.UpgradeUnit.UpgradeUnitDescription _allUpgr = null;
    /// <summary>
    /// Holds the width of the last crown created in _init. Every scroll position is computed from
    /// this one width.
    /// </summary>
    private int _itemWidth;
    /// <summary>
    /// Set by incUpgrLvl and consumed in OnUpdate when the return scroll ends, so that the second,
    /// upgrade scroll is chained after it.
    /// </summary>
    private bool _needUpgrade;

    [Widget.BindWidget("panel")] 
    private PanelWidget _panel = null;
    /// <summary>
    /// Non-null only while a scroll animation is running. isScrolled uses it as the busy flag.
    /// </summary>
    private ScrolledData _scrolledData = null;

    #endregion

    #region Properties
    
    public string crownImageIdAvailable { get; private set; }
    public string crownImageIdCurrent   { get; private set; }
    public string crownImageIdUpgraded  { get; private set; }
    public string crownImageIdMax       { get; private set; }
    public string cur2UpgrImageId       { get; private set; }
    public string avail2curImageId      { get; private set; }
    public uint   changeUpgrFrames      { get; private set; }
    public float  changeUpgrImgTime     { get; private set; }

    public bool isScrolled { 
      get {return null != _scrolledData;} 
    }

    #endregion

    #region Base overrides

    /// <summary>
    /// Reset runs only when the runtime type is exactly this class, so a derived class does not get
    /// it from this constructor.
    /// </summary>
    public RollCrownsProgressWidget() {
      if (GetType() == typeof(RollCrownsProgressWidget)) {
        Reset();
      }
    }

    public override string GetTypeName() {
      return TypeName;
    }

    #endregion

    public override void OnUpdate(float theDelta) {
      base.OnUpdate(theDelta);

      if (isScrolled) {
        ScrolledData sd = _scrolledData;
        sd.elapsedTime += theDelta;

        // Snapping to endPos on the last frame removes any rounding left by the per-frame steps.
        // The field is cleared before chaining so that the next ScrolledData can be installed.
        if (sd.elapsedTime >= sd.fullTime) {
          _panel.HorzScrollBar.ScrollPos = sd.endPos;
          _scrolledData = null;

          // Example with _currUpgrLvl = 2: crown 3 becomes Upgraded and crown 4 becomes Current.
          // The level becomes 3, and the panel scrolls to level 3 at upgrade speed. The original
          // callback is passed on and fires only when this second scroll ends.
          if (_needUpgrade) {
            _setItemsNewState(_currUpgrLvl);
            ++_currUpgrLvl;

            _setScrollPosByUpgradeLevel(_currUpgrLvl, false, _upgrMoveSpeed, sd.onFinishCallback);
            _needUpgrade = false;
          } else if (null != sd.onFinishCallback) {
            sd.onFinishCallback();
          }
        } else {
          // The position is linear in time. Example: start 0, speed 25, elapsed 2 s, forward
          // direction gives 0 + 50 = 50.
          float scrollLen = sd.elapsedTime*sd.speed;
          _panel.HorzScrollBar.ScrollPos = sd.startPos + Convert.ToInt32(scrollLen*sd.dir);
        }
      }
    }

    public void setData(ArmyUnit creatureDesc) 
    {
      if (isScrolled) {
        _log.Error("RollCrownsProgressWidget.setData(): widget is busy");
      } else {
        // The panel is rebuilt only on the first call or when the creature's level differs.
        // Calling again with the same level leaves the crowns and the scroll position untouched.
        if (_currUpgrLvl < 0 || _currUpgrLvl != creatureDesc.upgradeLevel) {
          _getSettings();
          _allUpgr = DataStructs.UpgradeUnit.UpgradeUnitManager.getUpgrDescByCreatureId(creatureDesc.uid);
          _currUpgrLvl = (int)creatureDesc.upgradeLevel;
          _maxUpgrLvl = _allUpgr.getUpgradesCount();
          _init(creatureDesc);
        }
      }
    }

    /// <summary>
    /// If the widget is busy or already at the maximum level, the callback runs at once and the
    /// level does not change. Otherwise the return scroll starts from wherever the panel was left.
    /// </summary>
    public void incUpgrLvl(Action onFinishCallback) {
      if (!isScrolled && _currUpgrLvl < _maxUpgrLvl) {
        _setScrollPosByUpgradeLevel(_currUpgrLvl, false, _returnMoveSpeed, onFinishCallback);
        _needUpgrade = true;
      } else if (null != onFinishCallback) {
        onFinishCallback();
      }
    }

    private void _getSettings() {
      _shift = GetUserAttributeHelper.getAsInt(this, shiftUserAttr);
      _returnMoveSpeed = GetUserAttributeHelper.getAsSingle(this, returnSpeedUserAttr);
      _upgrMoveSpeed = GetUserAttributeHelper.getAsSingle(this, upgrSpeedUserAttr);
      crownImageIdAvailable = GetUserAttributeHelper.getAsStr(this, availableImgUserAttr);
      crownImageIdCurrent = GetUserAttributeHelper.getAsStr(this, currentImgUserAttr);
      crownImageIdUpgraded = GetUserAttributeHelper.getAsStr(this, upgradedImgUserAttr);
      crownImageIdMax = GetUserAttributeHelper.getAsStr(this, maxImgUserAttr);
      cur2UpgrImageId = GetUserAttributeHelper.getAsStr(this, cur2UpgrImageUserAttr);
      avail2curImageId = GetUserAttributeHelper.getAsStr(this, avail2curImageUserAttr);
      changeUpgrFrames = GetUserAttributeHelper.getAsUInt(this, changeUpgrFramesUserAttr);
      changeUpgrImgTime = GetUserAttributeHelper.getAsSingle(this, changeUpgrImgTimeUserAttr);
    }

    /// <summary>
    /// Crowns for levels 1 to _maxUpgrLvl are laid left to right with a _shift gap between them.
    /// Example: width 100, shift 5, three levels gives x = 0, 105 and 210, and a scroll range of 0
    /// to 310.
    /// </summary>
    private void _init(ArmyUnit creatureDesc) {
      if (_panel != null) {
        _panel.RemoveAllChilds();
        Geom2d.Vector curPos = new Geom2d.Vector();

        for (int i = 1; i <= _maxUpgrLvl; ++i) {
          if (i != 1) {
            curPos.X += _shift;
          }

          RollCrownItemWidget widget = new RollCrownItemWidget();
          _panel.AddChild(widget);
          widget.setData(_allUpgr.getUpgradeDescByLevel(i), _calcState(i), this, creatureDesc);
          _itemWidth = widget.Width;
          widget.Position = curPos;
          curPos.X += widget.Width;
        }

        _panel.HorzScrollBar.SetRange(0, curPos.X);
        // force makes the jump immediate, so the speed argument is never used here.
        _setScrollPosByUpgradeLevel(_currUpgrLvl, true, Single.Epsilon, null);
      }
		}
    
    private void _setScrollPosByUpgradeLevel(int upgrLvl, bool force, float speed, Action onFinishCallback) {
      int scrollTo = _getScrollPosForUpgradeLevel(upgrLvl);

      if (force) {
        _panel.HorzScrollBar.ScrollPos = scrollTo;

        if (null != onFinishCallback) {
          onFinishCallback();
        }
      } else {
        int curPos = _panel.HorzScrollBar.ScrollPos;

        // For level 1 the start is pulled back by one crown plus half the gap, so the scroll
        // visibly moves in from the left. Example: width 100, shift 5 gives curPos - 102, because
        // the integer half of 5 is 2.
        if (upgrLvl == 1) {
          curPos -= _itemWidth+_shift/2;
        }

        _scrolledData = new ScrolledData(curPos, scrollTo, speed, onFinishCallback);
      }
    }

    private int _getScrollPosForUpgradeLevel(int upgrLvl) {
      // This is the scroll offset that centres crown number upgrLvl + 1, the next one to earn,
      // clamped at 0. Example: width 100, shift 5, panel 300, level 2 gives 2*105 + 50 - 150 =
      // 110.
      int scrollTo = Math.Max(0, upgrLvl*(_itemWidth+_shift) + _itemWidth/2 - _panel.Width/2);
      return scrollTo;
    }

    /// <summary>
    /// Example with _currUpgrLvl = 2: levels 1 and 2 are Upgraded, level 3 is Current, and levels 4
    /// and above are Available.
    /// </summary>
    private RollCrownItemWidget.State _calcState(int checkedUpgrLvl) {
      RollCrownItemWidget.State state = RollCrownItemWidget.State.Available;

      if (checkedUpgrLvl <= _currUpgrLvl) {
        state = RollCrownItemWidget.State.Upgraded;
      } else if (checkedUpgrLvl == _currUpgrLvl+1) {
        state = RollCrownItemWidget.State.Current;
      }
      return state;
    }

    /// <summary>
    /// Only the two crowns next to the level being earned change state. Every other crown keeps the
    /// state it was given in _init.
    /// </summary>
    private void _setItemsNewState(int upgrLvl) {
      int asUpgraded = upgrLvl+1;
      int asNext = upgrLvl+2;

      _panel.ForEachChild(false, 
        w => {
          RollCrownItemWidget upgradable = w as RollCrownItemWidget;

          if (null != upgradable) {
            if (upgradable.upgradeLevel == asUpgraded) {
              upgradable.setNewState(RollCrownItemWidget.State.Upgraded, false);
            } else if (upgradable.upgradeLevel == asNext) {
              upgradable.setNewState(RollCrownItemWidget.State.Current, false);
            }
          }
        }
      );
    }

    private class ScrolledData {
      public int startPos;
      public int endPos;
      public float elapsedTime = Single.Epsilon;
      public Action onFinishCallback;
      public float fullTime = 1f;
      public float dir = 1f;
      public float speed = _defaultUpgrMoveSpeed;

      public ScrolledData(int startPos, int endPos, float speed, Action onFinishCallback) {
        this.startPos = startPos;
        this.endPos = endPos;
        elapsedTime = Single.Epsilon;
        // Example: start 0, end 110, speed 25 takes 110/25 = 4.4 s. The direction sign alone
        // carries the way of travel, so the speed stays positive.
        fullTime = Math.Abs(endPos-startPos)/speed;
        this.speed = speed;
        dir = endPos > startPos ? 1f : -1f;
        this.onFinishCallback = onFinishCallback;
      }
    }

  }
}
