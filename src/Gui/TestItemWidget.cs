/*
 * List item that shows the button state through a frame image on a child named "back", and adds
 * one attribute, "reserved", ahead of the base attributes. The attribute calls accept and report
 * that attribute without storing anything, and pass all other indices to the base class.
 */
using Gui;

namespace Gui
{
    public class TestItemWidget : ListViewItemWidget
    {
        public new const string TypeName = "test_item";

        public TestItemWidget()
        {
            if (this.GetType() == typeof(TestItemWidget))
                this.Reset();
        }

        protected FrameWidget               mBackWidget = null;
        /// <summary>
        /// Names are looked up by TestItemWidgetAttributes value; GetAttributeName reads this array
        /// for every index below amount, so the enum's amount must equal the array length.
        /// </summary>
        protected static readonly string[] mAttrNames = { "reserved" };

        public override string GetTypeName() { return TypeName; }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            TestItemWidget itemWidget = theWidget as TestItemWidget;
            if (itemWidget != null)
            {
            }
            return this;
        }

        public override Widget Clone()
        {
            return new TestItemWidget().Copy(this);
        }

        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);

            // Only a child named exactly "back" is kept, and only when it is a FrameWidget;
            // otherwise the reference is null and state changes show nothing.
            if (theChild.Name == "back")
                mBackWidget = theChild as FrameWidget;
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();

            // The numeric value of the state is used directly as the frame index, so the frame
            // image needs one frame per state, in enum order.
            if (mBackWidget != null)
                mBackWidget.ImageFrame = (uint)mState;

        }

        public override int GetAttributeIndex(string theName)
        {
            // Local names are checked first, so a base attribute with the same name would be found
            // here instead.
            for (int i = 0; i < mAttrNames.Length; ++i)
                if (mAttrNames[i] == theName)
                    return i;
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            // Indices from 0 up to amount map to the local array; any other index goes to the base
            // class.
            if (theIndex >= 0 && theIndex < (int)TestItemWidgetAttributes.amount)
                return mAttrNames[theIndex];
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            return (int)TestItemWidgetAttributes.amount;
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            TestItemWidgetAttributes index = (TestItemWidgetAttributes)theIndex;
            switch (index)
            {
            // "reserved" is accepted but ignores the value, and setting it still reports success.
            case TestItemWidgetAttributes.reserved:
                break;
            default:
                return base.SetAttribute(theIndex, theValue);
            }
            return true;
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            TestItemWidgetAttributes index = (TestItemWidgetAttributes)theIndex;
            switch (index)
            {
            // theValue is left unchanged for "reserved" while the call still reports success.
            case TestItemWidgetAttributes.reserved:
                break;
            default:
                return base.GetAttribute(theIndex, ref theValue);
            }
            return true;
        }

        public override bool IsDefaultAttribute(int _index)
        {
            TestItemWidgetAttributes index = (TestItemWidgetAttributes)_index;

            switch (index)
            {
            // "reserved" is never reported as holding its default, so it always counts as set.
            case TestItemWidgetAttributes.reserved:
                break;
            default:
                return base.IsDefaultAttribute(_index);
            }
            return false;
        }

    } // class TestItemWidget

} // namespace Gui
