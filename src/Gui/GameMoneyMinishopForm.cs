/*
 * Mini-shop for game money, built on MinishopGoodsForRealForm with _findMoney as its item filter.
 * GameMoneyShopItem adapts an ItemDesc to the shop widget's item interface, with texts resolved
 * through TextManager and ItemTooltipHelper. The static _form holds the open instance; closing
 * resets the session's trade result, runs the optional close callback and clears _form.
 */
using System;
using Logic;
using SharedTypes;
using Common;
using Gui;
using Geom2d;
using Graphics;
using UnityEngine;
using RPG;
using Runes;
using Loot;

namespace Gui
{
  public sealed class GameMoneyMinishopForm : MinishopGoodsForRealForm
  {
    public new const string TypeName = "GameMoneyMinishopForm";

    public class GameMoneyShopItem : MinishopForRealItemWidget.IShopItemDesc
    {
      
      public GameMoneyShopItem(ItemDesc itemDesc)
      {
        this.itemDesc = itemDesc;
        TextManager textMgr = TextManager.Singleton;
        itemNameText = itemDesc.name;
        // The effect text is built once here, with MS_GoldName as format argument and context
        // parameters resolved through _OnContextParam, which hands this item's desc and
        // creditsInfo to ItemTooltipHelper.
        itemEffectDescText = textMgr.ParseAndFormat("MS_ItemEffectDesc", new ContextKeyResolver(_OnContextParam),
                                                   "MS_GoldName");
      }

      private void _OnContextParam(string theName, ref string theValue, ref bool theResult)
      {
        ItemTooltipHelper.OnContextParam(itemDesc, null, creditsInfo, null, theName, ref theValue, ref theResult);
      }

      public ulong itemsCount { get; set; }
      public string buyItemBtnTooltip { get { return string.Empty; } }
      public string useItemBtnTooltip { get { return string.Empty; } }
      public string itemNameText { get; set; }
      public string itemEffectDescText { get; set; }

      public string itemCountText
      {
        get
        {
          // A count of zero yields an empty string, so no count is shown.
          if (itemsCount > 0)
          {
            return TextManager.Singleton.ParseAndFormat("MS_ItemsCount", itemsCount);
          }
          return string.Empty;
        }
      }

      public string itemDescIcon { get { return itemDesc.icon; } }
      public bool isHaveItem { get; set; }
      public ItemForCredits2 creditsInfo { get; set; }
      public ItemDesc itemDesc { get; set; }
      public MinishopForRealItemWidget shopItemWidget { get; set; }
    };

    // --- Constructors -------------------------------

    public GameMoneyMinishopForm()
    {
      // The money filter is assigned before Reset runs; unlike the other forms, Reset is called
      // unconditionally.
      onFindItems = _findMoney;
      Reset();
    }

    // --- Managment ----------------------------------

    public static GameMoneyMinishopForm show(IMinishopAction actionOnExit)
    {
        // This overload always activates and replaces _form, even when one is already open.
        _form = (Manager.Singleton.ActivateForm(TypeName) as GameMoneyMinishopForm);

        if (_form != null)
        {
            _form.actionOnExit = actionOnExit;
        }

        return _form;
    }
    
	public static GameMoneyMinishopForm show(System.Action onClose)
    {
        // This overload reuses an open form and keeps its existing _onClose; the new callback is
        // stored only when a form is created.
        if (_form == null)
        {
            _form = (Manager.Singleton.ActivateForm(TypeName) as GameMoneyMinishopForm);
            _form._onClose = onClose;
        }
        return _form;
    }

    public static GameMoneyMinishopForm show()
    {
        // The cast selects the Action overload, so no close callback is set.
        return show((System.Action)null);
    }

    // --- Items searcher -----------------------------

    bool _findMoney(ItemDesc desc, bool findAvaliableOnly)
    {
      LogicSession session = GameCore.getSession();
      if (desc.category == ItemDecl.ItemCategories.Money &&
         session != null && session.playerData != null && session.playerData.itemsForCredits != null)
      {
        // With findAvaliableOnly a money item qualifies only if its uid is in the player's
        // mini-shop list; without it every money item qualifies. Without a session, player data or
        // credit items nothing matches.
        if (findAvaliableOnly)
        {
          foreach(var id in session.playerData.itemsForCredits.gameMoneyMiniShopList)
          {
            if (id == desc.uid)
            {
              return true;
            }
          }
        }
        else
        {
          return true;
        }
      }
      return false;
    }

    // --- Form -----------------------------------

    public override void OnDeactivate()
    {
      base.OnDeactivate();
      
      if (_session != null)
      {
        // The trade result is reset to false whenever the shop closes.
        _session.setTradeOperationResult(false);
      }
      if (_onClose != null)
      {
        // The close callback runs after the base deactivation and the trade reset, while _form is
        // still set.
        _onClose();
      }
      _form = null;
    }

    public override string GetTypeName() { return TypeName; }

    private System.Action _onClose = null;
	private static GameMoneyMinishopForm _form = null;
  }

} // namespace Gui
