/*
 * Base widget for one mail message that shows the sender's name and avatar and leaves the message
 * body to subclasses. Subclasses set _senderHeroId or _senderHeroDesc and then call
 * _updatePlayerInfo. It renders at once from a known description, or asks the friends bar cache
 * for one. Every path ends in _updatePlayerInternal, which fills in defaults, calls updateMessage
 * and refreshes the widget. _clearPlayerData resets the shared sender state.
 */
using Common;
using UnityEngine;
using Logic;
using Protocol;

namespace Gui
{
public abstract class MailMessageWidget : CustomWidget
{
  public const string TypeName = "MailMessageWidget";

  protected string _playerName;
  protected Graphics.Image _playerAvatar;
  protected SimpleHeroDescription _senderHeroDesc;
  protected ObjectId _senderHeroId = ObjectId.invalidId;
  protected Logic.LogicSession _session = GameCore.getSession();

  [Widget.BindWidget("avatarImage")]
  protected ImageWidget _avatarImage;
  [Widget.BindWidget("itemImage")]
  protected ImageWidget _itemImage;
  [Widget.BindWidget("extraMessageImage")]
  protected ImageWidget _extraMessageImage;
  [Widget.BindWidget("messageAcceptedCheckbox")]
  protected CheckboxWidget _messageAcceptedCheckbox;
  [Widget.BindWidget("messageText")]
  protected RichTextWidget _messageText;
  [Widget.BindWidget("acceptButton")]
  protected ButtonExWidget _acceptButton;
  [Widget.BindWidget("sendButton")]
  protected ButtonExWidget _sendButton;
  [Widget.BindWidget("itemTooltip")]
  protected HintAreaWidget _itemTooltip;

  protected MailMessageWidget()
  {
  }

  public override void OnAddedToParent()
  {
    base.OnAddedToParent();

    // The accepted checkbox starts checked each time the widget is attached to a parent.
    _messageAcceptedCheckbox.Checked = true;
  }

  protected void _clearPlayerData()
  {
    _senderHeroDesc = null;
    _senderHeroId = ObjectId.invalidId;
    _playerAvatar = null;
    _playerName = string.Empty;
  }

  protected void _updatePlayerInfo()
  {
    if (_senderHeroDesc != null)
    {
      _updatePlayerInternal();
      return;
    }

    FriendsBarCache friendsBarCache =
      GameCore.getFriendsBarCache();

    if (friendsBarCache != null)
    {
      // The lookup result arrives through this callback, so rendering happens twice: once right
      // away at the end of the method with placeholders, and again here once the lookup finishes,
      // whether it succeeded or not.
      friendsBarCache.getSimpleHeroDesc(_senderHeroId, 
        (bool result, Protocol.SimpleHeroDescription simpleDesc) =>
      {
        if (result && simpleDesc != null)
        {
          _playerName = simpleDesc.name;
          _senderHeroDesc = simpleDesc;

          // The avatar is only loaded when none is set yet; a valid loaded image replaces the
          // placeholder texture.
          if (_playerAvatar == null)
          {
            GameCore.getSocialNetworkApi().LoadAvatar (
              simpleDesc.avatar,
              simpleDesc.sex,
              (object o, Graphics.Image t) =>
            {
              if (t != null
                && t.IsValid)
              {
                _setAvatar(t);
              }
            },
            true, null);
          }
        }

        _updatePlayerInternal();
      });
    }

    _updatePlayerInternal();
  }

  private void _updatePlayerInternal()
  {
    // An empty name falls back to the localized anonymous text.
    if (string.IsNullOrEmpty(_playerName))
    {
      _playerName = Common.TextManager.Singleton.GetText ("RMF_Anonymous");
    }

    if (_playerAvatar == null)
    {
      _setUnknownAvatar();
    }
    _avatarImage.Visible = true;

    updateMessage ();
    Invalidate();
    UpdateWidgetState();
  }

  private void _setUnknownAvatar()
  {
    _avatarImage.ImageId = "textures/faces_avatars/face_female";
  }

  private void _setAvatar(Graphics.Image texture)
  {
    _playerAvatar = texture;
    _avatarImage.Image = _playerAvatar;
  }

  public override string GetTypeName ()
  {
    return TypeName;
  }

  /// <summary>
  /// Subclasses fill in the message content here; it runs on every player info refresh.
  /// </summary>
  protected abstract void updateMessage();
}

}
