/*
 * Shows an action menu for one clan member, with buttons to promote to leader, toggle officer
 * rank, kick, rename the clan, dissolve the clan and leave the clan. show() stores the member and
 * a Big or Small layout, and then _init sizes the form from the matching plank, truncates the name
 * and enables each button from the player's own clan permissions. A click closes this form first.
 * For most actions it then opens a yes/no InfoMessageForm whose first button sends the request
 * through session.serverLocation, and replies go to _checkError. Rename instead opens ClanEditForm
 * and queues a ClanEditTradeTask.
 */
using Clans;
using UnityEngine;

namespace Gui
{
  public class ClanSettingsForm : Form
  {
    public const string TypeName = "ClanSettingsForm";
    /// <summary>
    /// Maximum number of name characters shown before the name is cut and "..." appended.
    /// </summary>
    public const int iHeroNameLenght = 20;

    [Widget.BindWidget("plank")]
    protected ImageWidget _plank;

    [Widget.BindWidget("plank_small")]
    protected ImageWidget _plankSmall;

    [Widget.BindWidget("globalCloseBtn")]
    protected ButtonWidget _closeBtn;

    [Widget.BindWidget("title")]
    protected RichTextWidget _title;

    [Widget.BindWidget("name")]
    protected RichTextWidget _name;

    [Widget.BindWidget("name_small")]
    protected RichTextWidget _nameSmall;

    [Widget.BindWidget("makeLider")]
    protected ButtonWidget _makeLider;

    [Widget.BindWidget("makeOfficer")]
    protected ButtonWidget _makeOfficer;

    [Widget.BindWidget("turnOut")]
    protected ButtonWidget _turnOut;

    [Widget.BindWidget("turnOut_small")]
    protected ButtonWidget _turnOutSmall;

    [Widget.BindWidget("rename")]
    protected ButtonWidget _rename;

    [Widget.BindWidget("dismiss")]
    protected ButtonWidget _dismiss;

    [Widget.BindWidget("closePanel")]
    protected Widget _closePanel;

    public enum FormMode
    {
      Big,
      Small
    };

    /// <summary>
    /// Set by show(). Big uses the plank layout and Small uses the plank_small layout.
    /// </summary>
    private FormMode _iFormMode = FormMode.Big;

    /// <summary>
    /// Member this menu acts on, set by show(). _init, OnUpdateData and the click handlers
    /// dereference it, so it must be set before any of them run.
    /// </summary>
    private Clans.ClanInfoManager.ClanMemberInfo _clanMember = null;

    public ClanSettingsForm()
    {
      if (GetType() == typeof(ClanSettingsForm))
      {
        Reset();
      }
    }

    static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ClanEditForm));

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
    /// Mode and member are stored before _init because _init reads both.
    /// </summary>
    public static ClanSettingsForm show(Clans.ClanInfoManager.ClanMemberInfo clanMember, FormMode iMode)
    {
      ClanSettingsForm form = Manager.Singleton.ActivateForm(TypeName, true) as ClanSettingsForm;
      if (form != null)
      {
        form._iFormMode = iMode;

        form._clanMember = clanMember;

        form._init();
      }
      return form;
    }

    protected void _init()
    {
      Logic.LogicSession ss = GameCore.getSession();
      SharedTypes.ClanDescription clanDescription = ss.playerData.clanDescription;

      {
        // The rename button is priced from the lot for clan_renameItemId. Without a lot, it gets
        // the icon for false and a price of 0.
        uint item_ID = GameCore.getSession().baseCoefficients.clan_renameItemId;
        SharedTypes.ItemForCredits2 item = GameCore.getSession().playerData.itemsForCredits.getLotDataByItemId(item_ID);
        if (item != null)
        {
          _rename.Format(Logic.ShopHelper.getPriceIconId(item.credits), item.actualPrice);
        }
        else
        {
          _rename.Format(Logic.ShopHelper.getPriceIconId(false), 0);
        }
      }

      string name = _clanMember.sHeroName;

      // For example, a 25-character name becomes its first 20 characters plus "...", 23 in all.
      // Names of 20 or fewer characters are unchanged.
      if (name.Length > iHeroNameLenght)
        name = name.Substring(0, iHeroNameLenght) + "...";

      _name.Format(name);
      _nameSmall.Format(name);

      // The form rectangle is taken from the chosen plank, and only that plank is shown.
      switch (_iFormMode)
      {
        case FormMode.Big:
          Rect = _plank.Rect;
          _plank.Visible = true;
          _plankSmall.Visible = false;
          break;
        case FormMode.Small:
          Rect = _plankSmall.Rect;
          _plank.Visible = false;
          _plankSmall.Visible = true;
          break;
      };

      if (clanDescription != null)
      {
        // Each button is enabled by a separate permission check for the player's own heroId, not
        // the target member's. With no clan description, the buttons keep their earlier Enabled
        // state.
        _makeLider.Enabled = clanDescription.checkPermission(SharedTypes.ClanDescription.ClanAction.IncreaseToALeader, ss.playerData.description.heroId);
        _makeOfficer.Enabled = clanDescription.checkPermission(SharedTypes.ClanDescription.ClanAction.IncreaseToAOfficer, ss.playerData.description.heroId);
        _turnOut.Enabled = clanDescription.checkPermission(SharedTypes.ClanDescription.ClanAction.KickClanMember, ss.playerData.description.heroId);
        _turnOutSmall.Enabled = clanDescription.checkPermission(SharedTypes.ClanDescription.ClanAction.LeaveClan, ss.playerData.description.heroId);
        _rename.Enabled = clanDescription.checkPermission(SharedTypes.ClanDescription.ClanAction.RenameClan, ss.playerData.description.heroId);
        _dismiss.Enabled = clanDescription.checkPermission(SharedTypes.ClanDescription.ClanAction.DissolveClan, ss.playerData.description.heroId);
      }
    }

    public override void OnUpdateData()
    {
      base.OnUpdateData();

      // Officers get the remove-officer text and soldiers the make-officer text; other member
      // types keep the previous TextId.
      switch (_clanMember.iMemberType)
      {
        case SharedTypes.ClanDescription.ClanMember.MemberType.OFFICER:
          _makeOfficer.TextId = "CSFT_removeOfficer";
          break;
        case SharedTypes.ClanDescription.ClanMember.MemberType.SOLDIER:
          _makeOfficer.TextId = "CSFT_makeOfficer";
          break;
      };
    }

    public override void OnUpdateState()
    {
      base.OnUpdateState();

      // The close panel follows whichever plank is visible, so it matches the layout chosen in
      // _init.
      _closePanel.Rect = _plankSmall.Visible ? _plankSmall.Rect : _plank.Rect;
    }

    public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
    {
      base.OnButtonEvent(theButton, theEvent, theParam);

      Logic.LogicSession session = GameCore.getSession();
      SharedTypes.ClanDescription clanDescription = session.playerData.clanDescription;

      // Any button event while the player has no clan only closes the form, whatever the button.
      if (clanDescription == null)
      {
        close();
        return;
      }

      if (theEvent == ButtonEvent.Click)
      {
        // The form is closed before acting. The dialogs and callbacks below still use _clanMember
        // and the session captured here.
        close();

        if (theButton == _makeLider)
        {
          var infoMessage = InfoMessageForm.show();
          infoMessage.setTitle("CSFT_Warning");
          infoMessage.setText("CSFT_makeLiderWarning", _clanMember.sHeroName);
          infoMessage.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, delegate (InfoMessageForm.InfoButton btn)
          {
            if (btn == InfoMessageForm.InfoButton.Btn1)
            {
              session.serverLocation.increaseToALeader(_clanMember.iHeroId, delegate (int result, int status)
              {
                _checkError(result, status);
              });
            }
          }, null);
        }
        else if (theButton == _makeOfficer)
        {
          // The warning text follows the current rank. An officer gets the S text, matching the
          // decreaseToASolder call below, and everyone else gets the O text.
          string textId = "CSFT_makeOfficerWarningO";
          if (_clanMember.iMemberType == SharedTypes.ClanDescription.ClanMember.MemberType.OFFICER)
          {
            textId = "CSFT_makeOfficerWarningS";
          }

          var infoMessage = InfoMessageForm.show();
          infoMessage.setTitle("CSFT_Warning");
          infoMessage.setText(textId, _clanMember.sHeroName);
          infoMessage.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, delegate (InfoMessageForm.InfoButton btn)
          {
            if (btn == InfoMessageForm.InfoButton.Btn1)
            {
              switch (_clanMember.iMemberType)
              {
                case SharedTypes.ClanDescription.ClanMember.MemberType.OFFICER:
                  session.serverLocation.decreaseToASolder(_clanMember.iHeroId, delegate (int result, int status)
                  {
                    _checkError(result, status);
                    // Unlike the other actions, the officer toggle also invalidates this form's
                    // data after the server reply.
                    InvalidateData();
                  });
                  break;
                case SharedTypes.ClanDescription.ClanMember.MemberType.SOLDIER:
                  session.serverLocation.increaseToAOfficer(_clanMember.iHeroId, delegate (int result, int status)
                  {
                    _checkError(result, status);
                    InvalidateData();
                  });
                  break;
              }
            }
          }, null);
        }
        else if (theButton == _turnOut)
        {
          var infoMessage = InfoMessageForm.show();
          infoMessage.setTitle("CSFT_Warning");
          infoMessage.setText("CSFT_turnOutWarning", _clanMember.sHeroName);
          infoMessage.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, delegate (InfoMessageForm.InfoButton btn)
          {
            if (btn == InfoMessageForm.InfoButton.Btn1)
            {
              session.serverLocation.kickClanMember(_clanMember.iHeroId, delegate (int result, int status)
              {
                _checkError(result, status);
              });
            }
          }, null);
        }
        else if (theButton == _rename)
        {
          // Opens ClanEditForm prefilled with the clan's current name and chevron. On confirm, a
          // ClanEditTradeTask is queued with true as its third argument, and each state callback
          // sends a RenameClan event when the API exists.
          ClanEditForm.show(clanDescription.name, clanDescription.chevron, delegate (string fullName, string smallName)
          {
            _log.Info("begin edit clan {0} <> {1}", fullName, smallName);
            Logic.ClanEditTradeTask.addTask(fullName, smallName, true,
              delegate (Logic.TradeTask.State state)
              {
                _log.Info("edit clan taskState={0}", state);

                SocialNetworkApi api = GameCore.getSocialNetworkApi();
                if (api != null)
                {
                  api.SendCustomEventStatisticsJS(
                    "RenameClan", "Clan", null, null, null, null
                    );
                }
              });
          });
        }
        else if (theButton == _dismiss)
        {
          var infoMessage = InfoMessageForm.show();
          infoMessage.setTitle("CSFT_Warning");
          // The clan name is wrapped in square brackets for the warning text.
          infoMessage.setText("CSFT_dismissWarning", string.Format("[{0}]", clanDescription.name));
          infoMessage.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, delegate (InfoMessageForm.InfoButton btn)
          {
            if (btn == InfoMessageForm.InfoButton.Btn1)
            {
              session.serverLocation.dissolveClan(delegate (int result, int status)
              {
                _checkError(result, status);

                SocialNetworkApi api = GameCore.getSocialNetworkApi();
                if (api != null)
                {
                  api.SendCustomEventStatisticsJS(
                    "DissolveClan", "Clan", null, null, null, null
                    );
                }
              });
            }
          }, null);
        }
        else if (theButton == _turnOutSmall)
        {
          var infoMessage = InfoMessageForm.show();
          infoMessage.setTitle("CSFT_Warning");
          infoMessage.setText("CSFT_turnOutWarningSmall", string.Format("[{0}]", clanDescription.name));
          infoMessage.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, delegate (InfoMessageForm.InfoButton btn)
          {
            if (btn == InfoMessageForm.InfoButton.Btn1)
            {
              // Captured before the request: true when the clan has exactly one member, so that
              // leaving is then reported as a DissolveClan event. For example, a member count of 1
              // gives true and 2 gives false.
              bool leader = session.playerData.clanDescription != null && session.playerData.clanDescription.members.Count == 1;
              
              session.serverLocation.leaveClan(delegate (int result, int status)
              {
                _checkError(result, status);

                if (leader)
                {
                  SocialNetworkApi api = GameCore.getSocialNetworkApi();
                  if (api != null)
                  {
                    api.SendCustomEventStatisticsJS(
                      "DissolveClan", "Clan", null, null, null, null
                      );
                  }
                }
              });
            }
          }, null);
        }
      }
    }

    /// <summary>
    /// Only a status of 0 is examined. In that case result is read as a ClanActionErrorCode, and
    /// any code other than Ok is logged. A nonzero status is ignored, and nothing is shown to the
    /// player either way.
    /// </summary>
    protected void _checkError(int result, int status)
    {
      if (status == 0)
      {
        SharedTypes.ClanActionErrorCode code = (SharedTypes.ClanActionErrorCode)result;
        switch (code)
        {
          case SharedTypes.ClanActionErrorCode.Ok:
            break;
          default:
            _log.Error("_checkError({0}, {1})", result, status);
            break;
        }
      }
    }
  }
}
