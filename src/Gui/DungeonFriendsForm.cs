/*
 * Shows a dungeon's friend slots as a centred grid, with buttons to buy the missing friends or to
 * invite them through the social network. One instance is kept in the static _form: Show activates
 * it through Manager and hands it the HeroDungeonInfo, and OnActivate hooks the session's
 * trade-result event and marks the form loaded, since _updateData and _updateWidgets do nothing
 * before that. _updateData rebuilds the slot widgets and then refreshes titles, prices and button
 * states. The invite path asks the server for a link id, collects friends to exclude, sets the
 * shared _waitForRequests flag and opens Invite50FriendsForm; stopWaitForRequests clears that
 * flag, but only updateGuiState or updateData redraws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Gui;
using static Gui.Widget;
using Geom2d;
using Graphics;
using Common;
using Logic;
using AI;


namespace Gui
{

public class DungeonFriendsForm : Form
{
  /// <summary>
  /// Name passed to Manager.Singleton.ActivateForm to create this form; GetTypeName returns it too.
  /// </summary>
  public new const string TypeName = "DungeonFriendsForm";

  // --- Public enums ---------------------

  public enum DungeonFriendsEvent
  {
    /// <summary>
    /// Raised by _buyFriend after every buy attempt, whether or not DungeonHelper accepted it; the
    /// param is the current HeroDungeonInfo.
    /// </summary>
    BuyDungeonFriends	= 0,
  }


  // --- Public delegates -----------------

  public delegate void DungeonFriendsListenerDelegate( DungeonFriendsForm theForm, DungeonFriendsEvent theEvent, object param);


  // --- Static methods -------------------
  public ButtonWidget getInviteButton()
  {
    return _inviteBtn;
  }

  public DungeonFriendsForm()
  {
    // Reset runs only when the runtime type is exactly this class, so an instance of a subclass
    // skips it here.
    if (GetType() == typeof(DungeonFriendsForm))
    {
      Reset();
    }
  }

  public override string GetTypeName() { return TypeName; }

  public static void CloseForm() 
  {
    // Deactivates whatever instance _form holds; OnDeactivate then unhooks the trade event and
    // sets _form back to null.
    Manager.Singleton.DeactivateForm(_form);
  }

  public static void stopWaitForRequests()
  {
      // Only clears the shared flag; no widget is redrawn until updateGuiState or updateData is
      // called.
      _waitForRequests = false;
  }

  public static void updateGuiState() 
  {
    // Both static refresh entry points do nothing while no form is shown.
    if (_form != null)
    {
      _form._updateWidgets();
    }
  }

  public static void updateData() 
  {
    if (_form != null)
    {
      _form._updateData();
    }
  }

  // --- Methods --------------------------

  public DungeonFriendsListenerDelegate DungeonFriendsListener
  {
    get
    {
      return mDungeonFriendsListener;
    }

    set
    {
      mDungeonFriendsListener = value;
    }
  }


  // --- Gui.Form implementarion --------------------------


  public override void OnDeactivate()
  {
    if (_session != null)
    {
      // Paired with the subscription in OnActivate, so a closed form no longer reacts to trade
      // results.
      _session.tradeOperationResultSet -= waitForTradeResult;
    }
    // Clearing _form lets the next Show activate a fresh form instead of reusing this one.
    _form = null;
    base.OnDeactivate();
  }

  public override void OnActivate()
  {
    base.OnActivate();
    if (_session != null)
    {
      _session.tradeOperationResultSet += waitForTradeResult;
    }
    // Set before _updateData, which returns early while this flag is false.
    _bFormLoaded = true;
    _updateData();
  }


  // --- Private methods -----------------------

  internal static DungeonFriendsForm Show(SharedTypes.HeroDungeonInfo info)
  {
    // A new form is activated only when none is recorded; a second Show reuses the open one and
    // re-initialises it with the new info.
    if (_form == null)
    {
      _form = (Manager.Singleton.ActivateForm(TypeName) as DungeonFriendsForm);
      // The request-wait flag is static and outlives closed forms, so it is cleared whenever a new
      // form is created.
      _waitForRequests = false;
    }

    if (_form != null)
      _form._init(info);

    return _form;
  }

  private void _init(SharedTypes.HeroDungeonInfo info)
  {
    if (info == null)
      return;


    // The army template supplies the avatar icon file, appended to _avatarPath, and the name shown
    // in the header.
    Logic.ArmyTemplate army    = _session.armiesContainer.getArmy(info.armyId);
    _armyAvatar.ImageId        = _avatarPath + army.icon;
    _info                      = info;

    _armyName.Format(army.name);
    _updateData();
  }

  private void _updateWidgets()
  {
    // Nothing is drawn before OnActivate has run or before _init has stored dungeon info.
    if (!_bFormLoaded || (_info == null))
      return;

    Logic.ArmyTemplate army    = _session.armiesContainer.getArmy(_info.armyId);
    if (army == null)
    {
      _log.ErrorA("Army template {0} not found", _info.armyId);
      return;
    }

    _title.Format("DF_Title");
    // The crew header shows accepted requests against the dungeon's friend limit, e.g. 3 and 5.
    _crewTitle.Format(_info.getAcceptedRequests(), _info.limitCount);

    if (_buyFriendShopItem != null)
    {
      _buyBtn.IconId = ShopHelper.getPriceIconId(_buyFriendShopItem.credits);
      // The buy button is priced for all still needed friends: an actualPrice of 20 with 3 friends
      // needed shows 60.
      _buyBtn.Format(_buyFriendShopItem.actualPrice*_info.getNeededFriends());
      _updateCredits();
    }
    else
    {
      // Without a shop item there is nothing to buy, so the price plank and buy button are hidden.
      _credits_plank.Visible = false;
      _buyBtn.Visible = false;
      _buyBtn.Format(string.Empty);
      // The invite button is centred horizontally in its parent: a 400-wide parent and a 120-wide
      // button give X = 140, Y unchanged.
      _inviteBtn.Position = new Vector((_inviteBtn.Parent.Width - _inviteBtn.Width)/2, _inviteBtn.Position.Y);
    }
 
    // Button enablement is re-evaluated on every refresh.
    _updateFriendsGUIState();
  }

  private void _updateCredits()
  {
    if (_buyFriendShopItem != null)
    {
        // The icon matches the currency the friend item is priced in.
        _moneyIcon.ImageId = ShopHelper.getPriceIconId(_buyFriendShopItem.credits);
    }
    LogicSession logicSession = GameCore.getSession();
    SharedTypes.HeroDescription heroDescription = null;
    if (logicSession != null && logicSession.playerData != null)
    {
        heroDescription = logicSession.playerData.description;
    }

    // For a credits item the crystal balance is shown, and only when the session's money type is
    // Crystal; otherwise the ordinary money balance is shown. Both balances are cast to uint for
    // formatting.
    if (_buyFriendShopItem.credits)
    {
        if (logicSession.moneyType == SharedTypes.MoneyType.Crystal)
        {
            ulong money = (ulong)heroDescription.GetMoney(SharedTypes.MoneyType.Crystal);
            _credits_count.Format(Helper.GetFormattedMoneyString((uint)money));
        }
    }
    else
    {

        ulong money = (ulong)heroDescription.GetMoney(SharedTypes.MoneyType.Money);
        _credits_count.Format(Helper.GetFormattedMoneyString((uint)money));
    }
  }

  private void _updateData()
  {
    // Same guard as _updateWidgets; _fillFriends reads _info.limitCount.
    if (!_bFormLoaded || (_info == null))
        return;

    _fillFriends();
    _updateWidgets();
  }

  internal void _updateFriendsGUIState()
  {
    // Slot widgets accept input only while no purchase result or invite request is pending.
    for (LinkedListNode<Widget> widget = _friends.FirstChild; widget != null; widget = widget.Next)
    {
       FriendBuyWidget itemWidget = widget.Value as FriendBuyWidget;
       if (itemWidget != null)
       {
        itemWidget.updateGuiState(!_waitForUpdateData && !_waitForRequests);
       }
    }

    // Invite and buy stay disabled while a purchase, battle start, trade result or invite request
    // is pending, and once the dungeon can already start its battle.
    bool flag = !_waitForUpdateData && !_session.waitingForStartBattle && !_session.waitingForTradeOperationResult && !_waitForRequests && !_info.canStartBattle();
    _inviteBtn.Enabled = flag;
    _buyBtn.Enabled = flag;
  }

  private void _fillFriends()
  {
    // Slots are rebuilt from scratch on each refresh, so old slot widgets are removed first.
    _friends.RemoveAllChilds();
    // This is where the wait flag set by _buyFriend is cleared, so a refresh after a purchase or a
    // failed trade re-enables the controls.
    _waitForUpdateData    = false;

    int friendsCount      = _info.limitCount;
    int rows              = 5;
    // cols is the number of horizontal lines (count divided by 5, rounded up) and complete the
    // slots per line (count divided by cols, rounded up), so slots spread evenly with at most five
    // per line; a limit of 7 gives cols = 2 and complete = 4, i.e. lines of 4 and 3.
    int cols              = friendsCount / rows + (friendsCount % rows > 0 ? 1 : 0);
    int complete          = friendsCount / cols + (friendsCount % cols > 0 ? 1 : 0);

    double posX = 0;
    double posY = 0;
    double spaceX = 0;
    double spaceY = 0;
    

    for (int j = 0; j < cols; j++)
    {
      double offset   = 0;
      bool first      = true;
      // cycle starts as a full line and is shortened only for a last line with fewer slots.
      int cycle       = complete;
      
      for (int i = 0; i < complete; i++)
      {
        // Slots are numbered line by line; the last line stops at friendsCount, e.g. at index 7
        // for a limit of 7.
        int realIndex = j*complete + i;
        if (realIndex >= friendsCount)
        {
            break;
        }

        // Slot index i shows the i-th accepted client; slots past that list stay empty with id 0.
        int socId = 0;
        if (_info.acceptedClients != null && realIndex < _info.acceptedClients.Count)
        {
            socId = _info.acceptedClients[realIndex];
        }

        FriendBuyWidget widget = new FriendBuyWidget();
        bool friendIsCredit = _buyFriendShopItem != null ? _buyFriendShopItem.credits : false;
        int friendPrice = _buyFriendShopItem != null ? _buyFriendShopItem.actualPrice : 0;
        // A slot offers buying only when it is empty and the item has a non-zero price.
        widget.init(socId, (socId == 0) && (friendPrice != 0), friendPrice, friendIsCredit);
        widget.Listener += onBuyFriend;
        widget.InviteFriendListener += _inviteFriends;

        if (first)
        {
            // Gaps are equal at both edges and between widgets: a 500-wide container with 4
            // widgets of width 100 gives spaceX = (500 - 400) / 5 = 20. The vertical gap is
            // computed the same way over cols lines.
            spaceX      = (_friends.Width - complete * widget.Width) / (double)(complete + 1);
            spaceY      = (_friends.Height - cols * widget.Height) / (double)(cols + 1);
            // A shorter last line is centred by an offset: 3 widgets of 100 with the same gap of
            // 20 give offset = (500 - (4*20 + 300)) / 2 = 60.
            if (friendsCount - realIndex < complete)
            {
                cycle    = friendsCount - realIndex;
                offset   = (_friends.Width - ((cycle + 1)*spaceX + cycle*widget.Width))/2;
            }
            first       = false;
        }
        
        // X adds the offset, i+1 gaps and i widths; Y adds j+1 gaps and j heights.
        posX      = offset + (i + 1) * spaceX + i * widget.Width;
        posY      = (j + 1) * spaceY + j * widget.Height;
        widget.Position = new Vector((int)posX, (int)posY);
        _friends.AddChild(widget);
      }
    }
  }

  public void onBuyFriend(FriendBuyWidget theWidget)
  {
    // A single slot's buy passes bAll = false; the buy button passes true.
    _buyFriend();
  }
  
  private void _buyFriend(bool bAll = false)
  {
    // After an accepted request the controls stay disabled until _fillFriends runs again.
    if (DungeonHelper.tryBuyDungeonFriend(_info, bAll))
    {
      _waitForUpdateData = true;
    }
    if (mDungeonFriendsListener != null)
    {
      mDungeonFriendsListener(this, DungeonFriendsEvent.BuyDungeonFriends, _info);
    }
  }

  public void waitForTradeResult(bool result)
  {
    if (!result)
    {
      // Only a failed trade rebuilds here, which also clears the purchase wait.
      _updateData();
    }
  }

  // --- GUI event handlers ---------------------

  public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
  {
    base.OnButtonEvent(theButton, theEvent, theParam);
    if (theEvent != ButtonEvent.Click) return;


    // Both close buttons are matched by widget name, the others by their bound field.
    if (theButton.Name == "globalCloseBtn" ||    theButton.Name == "closeBtn2")
    {
      CloseForm();
    }
    else if (theButton == _inviteBtn)
    {
      _inviteFriends();
    }
    else if (theButton == _buyBtn)
    {
        _buyFriend(true);
    }

  }
  
  private void _inviteFriends()
  {
      SocialNetworkApi api = GameCore.getSocialNetworkApi();
      // Without a social network API that supports dungeon invites the click does nothing.
      if (api != null && api.IsSupportedDungeonInvite()) // API is ready for work 
      {
          // The server reply arrives in getDungeonRequestLinkIdCallback.
          _session.serverLocation.getDungeonRequestLinkId(_info.armyId, getDungeonRequestLinkIdCallback); 
      }
  }

  public void getDungeonRequestLinkIdCallback(string extLinkId, int status)
  {
      // A non-zero status is only logged; the wait flag and widgets are left as they are.
      if (status != 0)
      {
          Debug.LogError(string.Format("Callback {0} called with error status {1}",
                                          MethodBase.GetCurrentMethod().Name, status));
          return;
      }

      // An empty link id ends the request wait and re-enables the controls.
      if (string.IsNullOrEmpty(extLinkId))
      {
          _waitForRequests = false;
          _updateWidgets();
          return;
      }

      SocialNetworkApi api = GameCore.getSocialNetworkApi();
      if (api != null) // API is ready for work 
      {
          // A new exclusion list is built for each reply, from accepted friends found in the
          // friends bar cache and from friends on cooldown.
          restrictedFriends = new List<string>();
          _eventKey = extLinkId;

          // Add from accepted list
          FriendsBarCache cache = GameCore.getFriendsBarCache();
          if (cache != null && _info.acceptedClients != null)
          {
              foreach(int friendSocId in _info.acceptedClients)
              {
                  FriendsBarItem friendInfo = cache.findFriendBarItem(friendSocId);
                  if (friendInfo != null)
                  {
                      _log.Info("Restricted by accepted friend {0}", friendInfo.mSocNetId);
                      restrictedFriends.Add(friendInfo.mSocNetId);
                  }
              }
          }

          // Add from cooldown list
          int limit = GameCore.getSession().baseCoefficients.dungeonMaxFriendsCooldownCount;
          List<SharedTypes.DungeonRequestCooldown> cooldownList = 
              _session.playerData.dungeonManager.getDungeonsCooldown();
          if (cooldownList != null)
          {
              foreach(SharedTypes.DungeonRequestCooldown item in cooldownList)
              {
                  _log.Info("Restricted by cooldown friend {0}", item.socNetId);
                  restrictedFriends.Add(item.socNetId);
              }
              
              // The invite limit shrinks by the cooldown count: a maximum of 10 with 3 on cooldown
              // passes a limit of 7.
              limit -= cooldownList.Count;
          }

          // The controls stay disabled until stopWaitForRequests plus a refresh, or an empty link
          // id, clears the flag.
          _waitForRequests = true;
          _updateWidgets();

          // Extra data for the invite form is looked up by the dungeon node id in a session
          // dictionary; it stays empty when absent.
          string dataString = string.Empty;
          if (_session != null && _session._kontagent != null)
          {
              string nodeId = _info.nodeId.ToString();
              if (_session._kontagent.dictionary.ContainsKey(nodeId))
                  dataString = _session._kontagent.dictionary[nodeId];            
          }

          _log.Info("Dungeon statistics data: " + dataString);
          _log.Info("Dungeon invites limit: " + limit.ToString());

          Invite50FriendsForm.Show(restrictedFriends, 
                                   Invite50FriendsForm.Mode.Dungeon, 
                                   _eventKey,
                                   dataString,
                                   limit);
      }
  }


  // --- Private fields -------------------------

  public const string _avatarPath = "textures/units_avatars/";
  /// <summary>
  /// The open instance, set by Show and cleared in OnDeactivate; the static helpers act on it.
  /// </summary>
  static DungeonFriendsForm _form = null;
  /// <summary>
  /// Static so callers without a form reference can clear it through stopWaitForRequests.
  /// </summary>
  static bool _waitForRequests    = false;

  private new static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(DungeonFriendsForm));

  /// <summary>
  /// The session and shop item are read once, when the form object is built.
  /// </summary>
  private Logic.LogicSession _session                     = GameCore.getSession();
  /// <summary>
  /// Null means no friend purchase is offered; the buy button and price plank are then hidden.
  /// </summary>
  private SharedTypes.ItemForCredits2 _buyFriendShopItem  = DungeonHelper.getBuyFriendShopItem();
  /// <summary>
  /// Set by an accepted purchase request and cleared by _fillFriends.
  /// </summary>
  private bool _waitForUpdateData                         = false;
  private SharedTypes.HeroDungeonInfo _info               = (SharedTypes.HeroDungeonInfo)null;
  /// <summary>
  /// Set in OnActivate; refreshes before that do nothing.
  /// </summary>
  private bool _bFormLoaded                               = false;
  /// <summary>
  /// Rebuilt on each successful link-id reply and passed to Invite50FriendsForm.
  /// </summary>
  private List<string> restrictedFriends;
  private string _eventKey                                = null;

  // Widgets
  [Widget.BindWidget("title")]            private RichTextWidget _title                 = (RichTextWidget)null;
  [Widget.BindWidget("crewTitle")]        private RichTextWidget _crewTitle             = (RichTextWidget)null;
  /// <summary>
  /// Container of the slot grid; its width and height drive the spacing in _fillFriends.
  /// </summary>
  [Widget.BindWidget("friends")]          private Widget _friends                       = (Widget)null;
  [Widget.BindWidget("moneyIcon")]        private ImageWidget _moneyIcon                = (ImageWidget)null;
  [Widget.BindWidget("credits_plank")]    private Widget _credits_plank                 = (Widget)null;
  [Widget.BindWidget("credits_count")]    private RichTextWidget _credits_count         = (RichTextWidget)null;
  [Widget.BindWidget("armyName")]         private RichTextWidget _armyName              = (RichTextWidget)null;
  [Widget.BindWidget("armyAvatar")]       private ImageWidget _armyAvatar               = (ImageWidget)null;
  [Widget.BindWidget("inviteBtn")]        private ButtonExWidget _inviteBtn             = (ButtonExWidget)null;
  [Widget.BindWidget("buyBtn")]           private ButtonExWidget _buyBtn                = (ButtonExWidget)null;

  // --- Protected fields ------------------------
  /**
   * Слушатель событий для формы.
   */
  protected DungeonFriendsListenerDelegate mDungeonFriendsListener;
}

} // namespace Gui
