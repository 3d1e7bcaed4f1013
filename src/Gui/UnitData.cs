/*
 * Links a battle unit stack to the widgets drawn over it on the arena form: a pawn bar or a unit
 * bar, plus a fly-text emitter. Each widget follows the given object transform through the given
 * camera. When both bars exist, the pawn bar takes priority for visibility and updates.
 */
using Battle;

namespace Gui
{
    public class UnitData
    {
        protected  UnitStack mUnitStack;
        protected ArenaUnitBarWidget mBarWidget;
        protected FlyTextEmitterWidget mEmitterWidget;

        protected ArenaPawnBarWidget _pawnBarWidget;

        public UnitData()
        {

        }

        public Battle.UnitStack UnitStack
        {
            get { return mUnitStack; }
            set { mUnitStack = value; }
        }

        /// <summary>
        /// Adds the pawn bar at the start of the form's children. Once set, it replaces the unit
        /// bar in unitAnimationEvent and UpdateUnitInfo.
        /// </summary>
        public void createPawnBarWidget(UnityEngine.Transform theObjectTransform, UnityEngine.Camera camera, ArenaForm form)
        {
            _pawnBarWidget = new ArenaPawnBarWidget();
            form.AddChildInStart(_pawnBarWidget);

            _pawnBarWidget.ObjectTransform = theObjectTransform;
            _pawnBarWidget.Camera = camera;
            _pawnBarWidget.Visible = true;
        }

        /// <summary>
        /// UnitStack must be set first, because the emitter is stored on it. Lifetime and offset
        /// come from the form, with the offset truncated to integers.
        /// </summary>
        public void createFlyWidget(UnityEngine.Transform theObjectTransform,UnityEngine.Camera camera,ArenaForm form)
        {
            mEmitterWidget = new FlyTextEmitterWidget();
            form.AddChildInStart(mEmitterWidget);
            mEmitterWidget.LifeTime = form.flyTextUnitLifeTime;
            mEmitterWidget.Offset = new Geom2d.Vector((int)form.flyTextUnitOffset.x, (int)form.flyTextUnitOffset.y);
            mEmitterWidget.MouseVisible = false;
            mEmitterWidget.Tag = this;
            mEmitterWidget.ObjectTransform = theObjectTransform;
            mEmitterWidget.Camera = camera;

            UnitStack.flyTextWidget = mEmitterWidget;

        }

        public void createUnitBarWidget(UnityEngine.Transform theObjectTransform, UnityEngine.Camera camera, ArenaForm form)
        {
            mBarWidget = new ArenaUnitBarWidget();
            form.AddChildInStart(mBarWidget);
            mBarWidget.Visible = true;
            mBarWidget.Tag = this;
            mBarWidget.ObjectTransform = theObjectTransform;
            mBarWidget.Camera = camera;
        }

        /// <summary>
        /// The bar is hidden while an animation runs (theStart true) and shown again when it ends.
        /// Only one bar is affected.
        /// </summary>
        public void unitAnimationEvent(bool theStart)
        {
            if (this._pawnBarWidget != null)
            {
                this._pawnBarWidget.Visible = !theStart;
            }
            else if (mBarWidget != null)
            {
                mBarWidget.Visible = !theStart;
            }
        }

        /// <summary>
        /// Passes the stack, health bar flag and order to whichever bar exists; only the unit bar
        /// uses theSide.
        /// </summary>
        public void UpdateUnitInfo(bool theSide,int theOrder, bool theHealthBarVisible)
        {
            if (this._pawnBarWidget != null)
            {
                this._pawnBarWidget.update(this.mUnitStack, theHealthBarVisible, theOrder);
            }
            else if (this.mBarWidget != null)
            {
                this.mBarWidget.Update(this.mUnitStack, theSide, theHealthBarVisible, theOrder);
            }
        }
    }
}
