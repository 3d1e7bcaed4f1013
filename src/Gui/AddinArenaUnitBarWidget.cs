/*
 * Shows one arena unit's order number and its class and upgrade icons. update fills both parts and
 * then sizes the bar to end at the upgrade icon's right edge.
 */
using System;
using UnityEngine;
using Common;
using Logic;
using Battle;

namespace Gui
{
	public class AddinArenaUnitBarWidget : CustomWidget
	{
		
		#region Console Log
		private static Common.Logger.Logger _logger				= Common.Logger.Logger.@get (typeof(AddinArenaUnitBarWidget));
		#endregion
		
		#region Constants
		/// <summary>
		/// Shown instead of a number when the order is zero or negative.
		/// </summary>
		public const string NOT_SET_ORDER			= "--"; 
		public const string TypeName				= "addin_unit_bar_info";
		#endregion
		
		#region Members Protected
		
		[Widget.BindWidget("order_back")]      
		protected ImageWidget  _orderImageWidget;
		
		[Widget.BindWidget("order_count")]      
		protected RichTextWidget  _orderNumTextWidget;
		
		[Widget.BindWidget("other_class_img")]      
		protected ImageWidget  _classUnitImageWidget;
		
		[Widget.BindWidget("other_upgrade_img")]      
		protected ImageWidget  _upgradeImageWidget;
		
		#endregion
		
		
		#region Constructor
		public AddinArenaUnitBarWidget()
		{
			if(GetType() == typeof(AddinArenaUnitBarWidget))
			{
				Reset();
			}
		}
		#endregion
		
		
		#region Widget Life
		public override string GetTypeName ()
		{
			return TypeName;
		}
		#endregion
		
		#region Methods
		/// <summary>
		/// Toggles the bar and each of its four parts together.
		/// </summary>
		public void setVisible(bool flag)
		{
			Visible = flag;
			
			_orderImageWidget.Visible = flag;
			_orderNumTextWidget.Visible = flag;
			_classUnitImageWidget.Visible = flag;
			_upgradeImageWidget.Visible = flag;
		}
		
		public void update(UnitStack us, int orderNum)
		{
			_setOrderData(orderNum);
			_setOthetData(us);
			
			// Width becomes the x of the upgrade image's far corner, so the bar ends at that icon.
			Width = _upgradeImageWidget.Rect.pt11.x;
		}
		
		#endregion
		
		#region Operations
		
		private void _setOrderData(int orderNum)
		{
			// For example, 3 shows "3", while 0 or -1 shows "--".
			if(orderNum > 0)
			{
				_orderNumTextWidget.Text = orderNum.ToString();
			}
			else
			{
				_orderNumTextWidget.Text = NOT_SET_ORDER;
			}
		}
		private void _setOthetData(UnitStack us)
		{
			// Update class
			_classUnitImageWidget.ImageId = HelperData.UnitDataHelper.getClassImageId(us.unitStackBase.unitBase.unitClass, us.unitStackBase.unitBase.tier);
			
			// Update upgrade
			_upgradeImageWidget.ImageId = HelperData.UnitDataHelper.getUpgradeImageId(us.unitStackBase.unitBase.unitDescription.upgradeLevel);
			
		}
		#endregion
		
		#region member's Encapsulated
		private static Common.Logger.Logger _log
		{
			get
			{
				return _logger;
			}
		}
		#endregion
		
	}
	
}
