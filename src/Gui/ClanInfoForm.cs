/*
 * Shows the player's clan screen with two views, one for the player's own clan details and one for
 * a clan top list, plus a button to create a clan when the player has none. show() activates the
 * form through the Manager, and then _init prices the create button and presses the info tab.
 * Later redraws go through OnUpdateData, which reads the session's clanDescription and hands off
 * to _fillClanInfo. The nested TabsWidget turns tab clicks into formType changes, and setting
 * formType invalidates the form so that OnUpdateData runs again. A static reference is set in
 * OnActivate and cleared in OnDeactivate, which lets onUpdateClanDescription refresh whichever
 * instance is open.
 */
using System;
using System.Collections.Generic;
using Clans;
using UnityEngine;

namespace Gui
{
  public class ClanInfoForm : Form
  {
    public const string TypeName = "ClanInfoForm";
    /// <summary>
    /// Holds the active instance between OnActivate and OnDeactivate. It is null while the form is
    /// closed, and then onUpdateClanDescription does nothing.
    /// </summary>
    static ClanInfoForm _clanInfoForm = null;

    [Widget.BindWidget("plank")]
    protected ImageWidget _plank;

    [Widget.BindWidget("globalCloseBtn")]
    protected ButtonWidget _closeBtn;

    [Widget.BindWidget("topWidget")]
    protected ClanTopWidget _topWidget;

    [Widget.BindWidget("infoWidget")]
    protected ClanInfoWidget _infoWidget;

    [Widget.BindWidget("clanRating")]
    protected RichTextWidget _rating;

    [Widget.BindWidget("participant")]
    protected RichTextWidget _participant;

    [Widget.BindWidget("message")]
    protected RichTextWidget _message;

    [Widget.BindWidget("helpBtn")]
    protected ButtonWidget _helpBtn;

    [Widget.BindWidget("createClan")]
    protected ButtonWidget _createClan;

    [Widget.BindWidget("btnChangeMessage")]
    protected ButtonWidget _btnChangeMessage;

    [Widget.BindWidget("infoPanel")]
    protected Widget _infoPanel;

    [Widget.BindWidget("topPanel")]
    protected Widget _topPanel;

    [Widget.BindWidget("tabs")]
    protected TabsWidget _tabs;

    [Widget.BindWidget("fromTitle")]
    protected RichTextWidget _fromTitle;

    [Widget.BindWidget("tabInfo")]
    protected TabWidget _tabInfo;

    [Widget.BindWidget("tabTop")]
    protected TabWidget _tabTop;


    /// <summary>
    /// Last clan description read by OnUpdateData; null means the player has no clan. A change from
    /// null to non-null is what makes OnUpdateData force the info tab once.
    /// </summary>
    private SharedTypes.ClanDescription _clanDescription = null;

    public enum FormType
    {
      ClanInfo,
      ClanTop
    };

    private FormType _formType = FormType.ClanInfo;
    /// <summary>
    /// Changing the value invalidates data, so the next OnUpdateData recomputes which of the info
    /// and top panels is visible. Assigning the current value does nothing.
    /// </summary>
    public FormType formType
    {
      get { return _formType; }
      set
      {
        if (_formType != value)
        {
          _formType = value;
          InvalidateData();
        }
      }
    }

    /// <summary>
    /// Tab button whose pressed look follows the ICustomTab isActive flag as well as input state.
    /// iFormType is bound from the form_type layout attribute and is the view that clicking the tab
    /// selects.
    /// </summary>
    public class TabWidget : FixedButtonExWidget, ICustomTab<TabWidget>
    {
      public const string TypeName = "ClanInfoForm.tab";

      [Widget.BindAttribute("form_type")]
      public FormType iFormType
      {
        get;
        private set;
      }

      event Action<TabWidget> _activated;
      event Action<TabWidget> ICustomTab<TabWidget>.activated
      {
        add { _activated += value; }
        remove { _activated -= value; }
      }

      private bool _isActive = false;
      bool ICustomTab<TabWidget>.isActive
      {
        get
        {
          return _isActive;
        }
        set
        {
          if (_isActive != value)
          {
            _isActive = value;
            // Mirrors the flag into Pressed so the button visuals change together with activation.
            Pressed = _isActive;
          }
        }
      }

      public TabWidget()
      {
        // Reset runs only when the runtime type is exactly TabWidget, so a subclass constructor
        // does not trigger it from here.
        if (GetType() == typeof(TabWidget))
        {
          Reset();
        }
      }

      public override string GetTypeName()
      {
        return TypeName;
      }

      /// <summary>
      /// Sets isActive directly through the interface. It does not go through the containing
      /// TabsWidget and does not change formType, so other tabs keep their state.
      /// </summary>
      public void forceActivateTab()
      {
        ICustomTab<TabWidget> me = this;
        me.isActive = true;
      }

      protected override ButtonState GetState()
      {
        ICustomTab<TabWidget> me = this;
        // While active, any base state other than Pressed, including hover or Disable, is reported
        // as Pressed, so an active tab always draws pressed.
        if (me.isActive)
        {
          ButtonState state = base.GetState();
          if (state != ButtonState.Pressed)
            return ButtonState.Pressed;
        }

        return base.GetState();
      }
    }

    /// <summary>
    /// Tab container that registers each child TabWidget and routes its clicks into the owning
    /// form's formType.
    /// </summary>
    public class TabsWidget : Gui.TabsWidget<TabWidget>
    {
      public const string TypeName = "ClanInfoForm.tabs";

      public TabsWidget()
      {
      }
      ClanInfoForm _clanInfoForm = null;
      private ClanInfoForm clanInfoForm
      {
        get
        {
          // The owning form is cast on first use and cached. If the cast gives null, the lookup is
          // repeated on the next access.
          if (_clanInfoForm == null)
            _clanInfoForm = form as ClanInfoForm;
          return _clanInfoForm;
        }
      }
      public override void OnChildAdded(Widget child)
      {
        base.OnChildAdded(child);
        TabWidget tab = child as TabWidget;
        if (tab != null)
        {
          addTab(tab);
          // Each added tab is both registered with the base container and subscribed, so its
          // clicks reach onButtonEvent.
          tab.Listener += onButtonEvent;
        }
      }

      public override void OnAddedToParent()
      {
        base.OnAddedToParent();
        Invalidate();
      }

      public override string GetTypeName()
      {
        return TypeName;
      }

      public void onButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
      {
        if (theEvent == ButtonEvent.Click)
        {
          // activateTab calls the predicate for each tab. Only the clicked tab returns true and
          // pushes its iFormType into the form, which triggers a data refresh if the type changed.
          activateTab(delegate (TabWidget tab)
          {
            bool same = tab == theWidget;
            if (same)
            {
              clanInfoForm.formType = tab.iFormType;
            }
            return same;
          });
        }
      }
    }

    public ClanInfoForm()
    {
      // Reset runs only for the exact ClanInfoForm type, not for subclasses.
      if (GetType() == typeof(ClanInfoForm))
      {
        Reset();
      }
    }

    public override string GetTypeName()
    {
      return TypeName;
    }

    /// <summary>
    /// Closes the form
    /// </summary>
    public void close()
    {
      Manager.Singleton.DeactivateForm(GetTypeName());
    }

    /// <summary>
    /// Activates the form by type name and initializes it. When the manager result isn't a
    /// ClanInfoForm, _init is skipped and null is returned.
    /// </summary>
    public static ClanInfoForm show()
    {
      ClanInfoForm form = Manager.Singleton.ActivateForm(TypeName, true) as ClanInfoForm;
      if (form != null)
        form._init();
      return form;
    }

    /// <summary>
    /// Prices the create-clan button from the lot for clan_createItemId and presses the info tab
    /// visually; formType itself is left unchanged here.
    /// </summary>
    protected void _init()
    {
      Logic.LogicSession ss = GameCore.getSession();
      SharedTypes.ClanDescription clanDescription = ss.playerData.clanDescription;
      SharedTypes.ItemForCredits2 item = ss.playerData.itemsForCredits.getLotDataByItemId(ss.baseCoefficients.clan_createItemId);
      if (item != null)
      {
        // item.credits selects the price icon and actualPrice is the amount shown. Without a lot,
        // the button gets the icon for false and a price of 0.
        _createClan.Format(Logic.ShopHelper.getPriceIconId(item.credits), item.actualPrice);
      }
      else
      {
        _createClan.Format(Logic.ShopHelper.getPriceIconId(false), 0);
      }
      _tabInfo.forceActivateTab();
    }

    public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
    {
      base.OnButtonEvent(theButton, theEvent, theParam);

      if (theEvent == ButtonEvent.Click)
      {
        if (theButton == _closeBtn)
        {
          close();
        }
        else if (theButton == _helpBtn)
        {
          var infoMessage = InfoMessageForm.show();
          infoMessage.setTitle("CIFT_HelpTitle");
          infoMessage.setText("CIFT_HelpContent");
          infoMessage.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null, null);
        }
        else if (theButton == _createClan)
        {
          // Opens the name editor. On confirm, a ClanEditTradeTask is queued with false as its
          // third argument; its state callback logs the state and, whenever the social network API
          // exists, sends a CreateClan statistics event for any state.
          ClanEditForm.show(delegate (string fullName, string smallName)
          {
            _log.Info("begin creating clan {0} <> {1}", fullName, smallName);
            Logic.ClanEditTradeTask.addTask(fullName, smallName, false,
              delegate (Logic.TradeTask.State state)
              {
                _log.Info("creating clan taskState={0}", state);

                SocialNetworkApi api = GameCore.getSocialNetworkApi();
                if (api != null)
                {
                  api.SendCustomEventStatisticsJS(
                    "CreateClan", "Clan", null, null, null, null
                    );
                }
              });
          });
        }
        else if (theButton == _btnChangeMessage)
        {
          ClanMessageForm.show();
        }
      }
    }

    public override void OnActivate()
    {
      base.OnActivate();
      // Registers this instance so that onUpdateClanDescription can reach it.
      _clanInfoForm = this;
    }

    public override void OnDeactivate()
    {
      base.OnDeactivate();
      _clanInfoForm = null;
    }

    static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ClanInfoForm));

    /// <summary>
    /// Refreshes the open form at once. If the player is in a clan, it then asks ClanInfoManager
    /// for member data and refreshes again when the data arrives. The callback rechecks
    /// _clanInfoForm because the form may have been deactivated while waiting.
    /// </summary>
    public static void onUpdateClanDescription()
    {
      if (_clanInfoForm != null)
      {
        _clanInfoForm.InvalidateData();

        if (GameCore.getSession().playerData.clanDescription != null)
        {
          ClanInfoManager.instance.updateData(false, delegate (List<ClanInfoManager.ClanMemberInfo> result)
          {
            if (_clanInfoForm != null)
              _clanInfoForm.InvalidateData();
          });
        }
      }
    }

    public override void OnUpdateData()
    {
      base.OnUpdateData();

      Logic.LogicSession ss = GameCore.getSession();

      // True only when the previous update saw no clan. The info tab is therefore forced once,
      // when a clan first appears, and not on every refresh.
      bool selectTab = _clanDescription == null;

      _clanDescription = ss.playerData.clanDescription;

      _fillClanInfo(selectTab);

      bool bClanInfo = _formType == FormType.ClanInfo;
      _infoWidget.Visible = bClanInfo;
      _infoPanel.Visible = bClanInfo;
      _topWidget.Visible = !bClanInfo;
      _topPanel.Visible = !bClanInfo;
      // Shown only when the player's own heroId has ChangeMsgOfTheDay permission in the current
      // clan; hidden with no clan.
      _btnChangeMessage.Visible = _clanDescription == null ? false : _clanDescription.checkPermission(SharedTypes.ClanDescription.ClanAction.ChangeMsgOfTheDay, ss.playerData.description.heroId);

      // Tab states are refreshed first so that the state read by the colour formats below is
      // current.
      _tabInfo.OnUpdateState();
      _tabTop.OnUpdateState();

      _tabInfo.Format(
            (_tabInfo.state == ButtonState.Pressed) ? "TabColorActive" :
            (_tabInfo.state == ButtonState.Disable) ? "TabColorDisabled" : "TabColorInactive"
            );
      _tabTop.Format(
        (_tabTop.state == ButtonState.Pressed) ? "TabColorActive" :
        (_tabTop.state == ButtonState.Disable) ? "TabColorDisabled" : "TabColorInactive"
        );
    }

    /// <summary>
    /// Without a clan, this shows the create button, disables the info tab and forces the top tab
    /// active with formType set to its iFormType. With a clan, it fills rating, members, message
    /// and title, enables the info tab and activates it only when bSelectInfoTab is set.
    /// </summary>
    private void _fillClanInfo(bool bSelectInfoTab)
    {
      if (_clanDescription == null)
      {
        _createClan.Visible = true;
        _participant.Visible = false;
        _message.Visible = false;
        // The rating label is cleared with an empty string while the player has no clan.
        _rating.Format(string.Empty);
        _fromTitle.Format("CIFT_TitleDefault");
        _tabInfo.Enabled = false;

        if (_tabs.getActiveTab() != _tabTop)
        {
          _tabs.activateTab(delegate (TabWidget tab)
          {
            if (_tabTop == tab)
            {
              formType = tab.iFormType;
              return true;
            }
            return false;
          });
        }
      }
      else
      {
        Logic.LogicSession ss = GameCore.getSession();

        _createClan.Visible = false;
        _participant.Visible = true;
        _message.Visible = true;

        _rating.Format((int)_clanDescription.rating);
        // Shows the member count against clan_maxMembersCount + 1. For example, 10 members and a
        // coefficient of 29 format as 10 and 30.
        _participant.Format(_clanDescription.members.Count, ss.baseCoefficients.clan_maxMembersCount + 1);
        // Message and name both pass through FoulFilter.Instance.fixString before display.
        _message.Format(ZalsaRio.UnityClient.FoulFilter.Instance.fixString(_clanDescription.msgOfTheDay));
        _fromTitle.Format("CIFT_TitleNamed", ZalsaRio.UnityClient.FoulFilter.Instance.fixString(_clanDescription.name));

        _tabInfo.Enabled = true;

        if (bSelectInfoTab && _tabs.getActiveTab() != _tabInfo)
        {
          _tabs.activateTab(delegate (TabWidget tab)
          {
            if (_tabInfo == tab)
            {
              formType = tab.iFormType;
              return true;
            }
            return false;
          });
        }
      }
    }
  }
}
