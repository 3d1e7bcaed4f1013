/*
 * Progress bar that switches its full-image frame by value: above 0.8 it uses frame 1, above 0.3
 * frame 2, and otherwise frame 3. Example: 0.5 gives frame 2, and exactly 0.8 also gives frame 2.
 */
using Common;

namespace Gui
{
    public class ChameleonProgressWidget : ProgressWidget
    {
        public const string TypeName = "chameleon_progress";

        public ChameleonProgressWidget()
        {
            if (GetType() == typeof(ChameleonProgressWidget))
                Reset();
        }

        #region IControl Members
        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void Reset()
        {
            base.Reset();
            // The empty frame is fixed at 0; the full frame is recomputed on each update.
            mImageEmptyFrame = 0;
            mImageFullFrame = 1;
        }

        public override Widget Clone()
        {
            return ((Widget)new ChameleonProgressWidget()).Copy(this);
        }

        #endregion IControl Members

        public override void OnUpdateState()
        {
            mImageFullFrame = GetImageFullFrame(mValue);

            base.OnUpdateState();
        }

        protected uint GetImageFullFrame(float theValue)
        {
            // Without a valid image, the frame falls back to 1.
            if (null == mImage || !mImage.IsValid)
				return 1;

			if (theValue > 0.8f)
                return 1;
            if (theValue > 0.3)
                return 2;

            return 3;
        }
    }
}
