/*
 * Full-screen tutorial overlay that claims pointer hits everywhere except over a few menu and
 * settings buttons on the arena or adventure screen. The constructor looks those buttons up once,
 * from ArenaForm when it is visible and otherwise from AdventurePanel. HitCheck then reports no
 * hit only where one of them is visible under the pointer. Every frame and every state update
 * resets the form's rectangle to the manager's scaled rectangle, and keys other than Escape are
 * passed on to the settings panel.
 */
using UnityEngine;
using Logic;
using Gui.Customs;

namespace Gui
{
    public class TutorialBlockerForm : Form
    {
        public const string TypeName = "TutorialBlockerForm";

        /// <summary>
        /// Static, so it is shared by every instance; OnDeactivate empties it.
        /// </summary>
        public static string WaitForWidgetName { get; set; }

        protected Widget mMusicMenuButton = null;
        protected Widget mSoundMenuButton = null;
        protected Widget mFullscreenMenuButton = null;
        protected Widget mQualityButton = null;
		
        protected Widget mSettingsButton = null;
        protected SettingsWidget mSettingsPanel = null;

        public TutorialBlockerForm()
        {
            if (GetType() == typeof(TutorialBlockerForm))
            {
                Reset();
            }

            // The lookup happens only at construction, so if neither screen is visible then, all
            // buttons stay null and HitCheck claims every point.
            Form mArenaForm = Manager.Singleton.FindForm("ArenaForm");

            if (mArenaForm == null || !mArenaForm.Visible)
            {
                mArenaForm = Manager.Singleton.FindForm("AdventurePanel");
            }

            if (mArenaForm != null && mArenaForm.Visible)
            {
                mMusicMenuButton = mArenaForm.FindWidget("music_menu_item");
                mSoundMenuButton = mArenaForm.FindWidget("sound_menu_item");
                mFullscreenMenuButton = mArenaForm.FindWidget("fullscreen_menu_item");
                mQualityButton = mArenaForm.FindWidget("hd_menu_item");
                mQualityButton = mArenaForm.FindWidget("hd_menu_item");
				
                mSettingsButton = mArenaForm.FindWidget("setting");
                mSettingsPanel = mArenaForm.FindWidget("settingPanel") as SettingsWidget;
            }
        }

        public override string GetTypeName() { return TypeName; }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            TutorialBlockerForm from = theWidget as TutorialBlockerForm;

            if (from != null)
            {
                // Empty
            }

            return this;
        }

        public override void Reset()
        {
            base.Reset();
        }

        public override Widget Clone()
        {
            return new TutorialBlockerForm().Copy(this);
        }

        private bool _hitCheckHelper(Widget theButton, Geom2d.Vector thePos)
        {
            // A button counts only when it is bound, visible through its world hierarchy and
            // contains the point.
            return (((theButton != null) && theButton.WorldVisible) && theButton.WorldRect.Contains10(thePos));
        }
		
        public override bool HitCheck(Geom2d.Vector thePos)
        {
            // False over any listed button means this form does not claim that point; everywhere
            // else it returns true.
            if (_hitCheckHelper(mSettingsButton, thePos) ||
                _hitCheckHelper(mMusicMenuButton, thePos) ||
                _hitCheckHelper(mSoundMenuButton, thePos) ||
                _hitCheckHelper(mFullscreenMenuButton, thePos) ||
                _hitCheckHelper(mQualityButton, thePos))
            {
                return false;
            }

            return true;
        }

        public override void KeyDown(KeyCode key)
        {
            // Escape is ignored entirely: neither base handling nor the settings panel receives
            // it.
            if (key != KeyCode.Escape)
            {
                base.KeyDown(key);

                if (mSettingsPanel != null)
                    mSettingsPanel.onFormKeyDown(key);
            }
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            // Runs every frame, so the overlay keeps matching the scaled screen rectangle after
            // size changes.
            ResizeAndPlace();
        }

        public override void OnUpdateState()
        {
            // The tutorial manager is refreshed before resizing and before the base state update.
            TutorialManager.Singleton.OnUpdateState();

            ResizeAndPlace();
			
            base.OnUpdateState();
        }

        public override void OnDeactivate()
        {
            WaitForWidgetName = string.Empty;
			
            base.OnDeactivate();
        }

        protected void ResizeAndPlace()
        {
            mRect = Manager.Singleton.ScaledRect;
        }

        public static TutorialBlockerForm Show()
        {
            TutorialBlockerForm form;

            form = Manager.Singleton.ActivateForm(TypeName) as TutorialBlockerForm;

            if (form == null) return form;

            // The rectangle is set before UpdateState, matching what ResizeAndPlace maintains
            // afterwards.
            form.Rect = Manager.Singleton.ScaledRect;
            form.UpdateState();
            Manager.Singleton.InvalidateLayout();

            return form;
        } 
	 
        internal static void Close()
        {
            // Deactivates by type name rather than through a stored instance.
            Manager.Singleton.DeactivateForm(TypeName);
        }	 
    }
}
