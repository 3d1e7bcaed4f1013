/*
 * Test form for RollCrownsProgressWidget. "create" loads army unit data, builds an ArmyUnit with
 * upgrade level 0 and a fixed uid, and hands it to the widget. "right" raises the widget's upgrade
 * level, and "close" hides the form. OnActivate stores the instance in the static form field,
 * which hide uses.
 */
using UnityEngine;
using System;
namespace Gui{
	public class RollCrownForm_test : Form
	{
		public new const string TypeName = "RollCrownForm_test";
		
		[BindWidget("btn_right")]
        private ButtonWidget _right;
        
		[BindWidget("btn_close")]
        private ButtonWidget _close;
        
		[BindWidget("progress")]
        private RollCrownsProgressWidget _progress;
        
		[BindWidget("btn_create")]
        private ButtonWidget _create;
        
		public RollCrownForm_test()
		{
			if (this.GetType() == typeof(RollCrownForm_test))
			{
				this.Reset();
			}
		}


        /// <summary>
        /// Set on activation and cleared by hide; hide does nothing while it is null.
        /// </summary>
        public static RollCrownForm_test form = null;
		public override string GetTypeName()
		{
			return TypeName;
		}
		public override void OnButtonEvent( ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
		{
			base.OnButtonEvent( theButton,  theEvent,  theParam);
			if ( (theEvent == ButtonEvent.Click) )
			{
				if(_close == theButton)
				{
					hide();
				}
				else if(_right == theButton)
				{
					_progress.incUpgrLvl(null);
				}
				else if(_create == theButton)
				{
					Storage.CStorageFolder vStorageFolderTemp = ResourceLoader.getArmyUnitData();
					// ArmyUnit.init is given the loaded storage folder before any unit is
					// constructed.
					DataStructs.ArmyUnit.init(vStorageFolderTemp);

				    var data = new DataStructs.ArmyUnit();
				    data.upgradeLevel = 0;
				    data.uid = 1343820848;
					_progress.setData(data);
					
					// The form is invalidated and its state updated so that it reflects the data
					// just set.
					Invalidate();
					UpdateState();
				}
			}
		}
		
		public override void OnActivate()
		{
			base.OnActivate();
            form = this;

		}
		public override void OnUpdate( float theDelta)
		{
			base.OnUpdate( theDelta);
		}
		public override void OnUpdateState()
		{
			base.OnUpdateState();
		}

        public static void show()
        {
            Manager.Singleton.ActivateForm(TypeName);
        }

        public static void hide()
        {
            if (form != null)
            {
                Manager.Singleton.DeactivateForm(form);
                form = null;
            }
        }
	}
}
