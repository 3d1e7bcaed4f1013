/*
 * Bar shown over a battle unit. update fills it from a unit stack: visibility, health fraction,
 * turn order text and class icon. OnUpdate shows or hides an add-in child according to
 * ArenaShowTooltipCheker.CheckShowPopup each frame. The children are bound by name, and each one
 * is null-checked before use.
 */
using Battle;
using Battle1;
using UnityEngine;

namespace Gui
{
	public class ArenaPawnBarWidget : JointWidget
	{
		public new const string TypeName = "ArenaPawnBarWidget";
		
		[Widget.BindWidget("health_bar")]
		protected ProgressWidget _healthBar;

        [Widget.BindWidget("addin_widget")]
        private Widget _addinWidget = null;

		[Widget.BindWidget("order_num")]
		private RichTextWidget _orderNumWidget = null;

		[Widget.BindWidget("class_img")]
		private ImageWidget _classWidget = null;
		

		public ArenaPawnBarWidget()
		{
			if (GetType() == typeof(ArenaPawnBarWidget))
				Reset();
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			
			ArenaPawnBarWidget source = theWidget as ArenaPawnBarWidget;
			if (source != null)
			{

			}

			return this;
		}

		public override Widget Clone()
		{
			return new ArenaPawnBarWidget().Copy(this);
		}

		public void update(Battle.UnitStack us, bool theHealthBarVisible, int order)
		{
			// The bar hides when the unit is dead or when the caller turns health bars off.
			Visible = !us.unitStackBase.isDead && theHealthBarVisible;
			if(_healthBar != null)
			{
				// Float casts avoid integer division: 30 of 120 health gives 0.25 rather than 0.
				_healthBar.Value = (float)us.unitStackBase.currHealth / (float)us.unitStackBase.unitBase.maxHealth;
			}

			if(_orderNumWidget != null)
			{
				// Zero or negative orders show "--" instead of a number.
				if(order > 0)
				{
					_orderNumWidget.Text = order.ToString();
				}
				else
				{
					_orderNumWidget.Text = "--";
				}
			}

			if(_classWidget != null)
			{
				_classWidget.ImageId = HelperData.UnitDataHelper.getClassImageId(us.unitStackBase.unitBase.unitClass, us.unitStackBase.unitBase.tier);
			}

		}

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if (_addinWidget != null)
            {
                bool visible = ArenaShowTooltipCheker.CheckShowPopup();
                // Visible is written only when it differs from the checker's result.
                if (_addinWidget.Visible != visible)
                {
                    _addinWidget.Visible = visible;
                }
            }
        }
	}
}
