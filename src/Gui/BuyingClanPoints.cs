/*
 * Purchase form for clan points that reuses the crystal purchase form. It shows the points to be
 * received as the chosen count times the item's value. show activates it, sets the item,
 * initialises the count at 1, stores the result callback and fills the count text. _updateValue
 * keeps that text in step with every later count change.
 */
using Common.Logger;
using SharedTypes;
using System;
using UnityEngine;

namespace Gui
{
    public class BuyingClanPoints : BuyingByCrystalForm
    {
       public const string TypeName = "BuyingClanPoints";

        public BuyingClanPoints()
         {
         }

         public override string GetTypeName()
         {
            return TypeName;
         }

         public static BuyingClanPoints show(ItemForCredits2 itemForCredits2, Action<BuyingByCrystalForm> action)
         {
            BuyingClanPoints form = Manager.Singleton.ActivateForm(TypeName, true) as BuyingClanPoints;
            if (form != null)
            {
               form._itemForCredits2 = itemForCredits2;
               form._init(1u);
               form._actionResult = action;
               // _itemDesc can be null after _init, in which case the count text is left unfilled.
               if(form._itemDesc != null)
               {
                    form._buyingCount.Format(form.iCurrentValue * form._itemDesc.value);
               }
            }
            return form;
         }

        protected override void _updateValue(int iValue)
        {
            base._updateValue(iValue);
            if (_itemDesc != null)
            {
                _buyingCount.Format(iCurrentValue * _itemDesc.value);
            }
        }
    }
}
