/*
 * Shows a dialog for splitting a rune count between a book item and a quick-slot item. show()
 * activates the shared form instance, stores both items and the result callback, then calls
 * _init(), which computes the total and starting split, hooks the drum and fills the title from
 * the book-side item. Drum changes move the split within zero and the total, and the two text
 * widgets show both sides. Confirming hands the form to the callback and then closes it.
 */
using System;
using Common;
using RPG;

namespace Gui
{
    public class MovingRunesForm : Form
    {
        /// <summary>
        /// Used as the key both to activate the form in show() and to deactivate it in close().
        /// </summary>
        public const string TypeName = "MovingRunesForm";
        
        private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(AdventurePanel));

        protected RunebookWidget.IRuneItem _source = null;
        protected RunebookWidget.IRuneItem _destination = null;
        protected Action<MovingRunesForm> _actionResult = null;

        [Widget.BindWidget("movingScroll")]
        protected DrumWidget _movingScroll = null;
        [Widget.BindWidget("left")]
        protected RichTextWidget _left = null;
        [Widget.BindWidget("right")]
        protected RichTextWidget _right = null;
        [Widget.BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn = null;

        [Widget.BindWidget("titleImage")]
        protected ImageWidget _titleImage = null;
        [Widget.BindWidget("titleText")]
        protected RichTextWidget _titleText = null;
        [Widget.BindWidget("titleContent")]
        protected RichTextWidget _titleContent = null;

        [Widget.BindWidget("okBuy")]
        protected ButtonWidget _okBuy = null;


        /// <summary>
        /// Total rune count being split, set by _initValues(); the drum never moves the value above
        /// it.
        /// </summary>
        public int iMaxValue { get; protected set; }
        /// <summary>
        /// Amount shown on the right; the left shows iMaxValue minus this.
        /// </summary>
        public int iCurrentValue { get; protected set; }


        public MovingRunesForm()
        {
            // Derived form types skip this Reset() call.
            if (GetType() == typeof(MovingRunesForm))
                Reset();
        }


		/// <summary>
		/// Returns null when the manager does not yield a MovingRunesForm; items and the callback
		/// are set before _init(), which reads them.
		/// </summary>
		public static MovingRunesForm show(RunebookWidget.IRuneItem src, RunebookWidget.IRuneItem dest, Action<MovingRunesForm> actionResult )
        {
            var form = Manager.Singleton.ActivateForm( TypeName, true ) as MovingRunesForm;
            if( null != form )
            {
                form._source = src;
                form._destination = dest;
                form._actionResult = actionResult;
				form._init();
            }
            return form;
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm( GetTypeName() );
        }

		protected void _init()
        {
            _initValues();

            _movingScroll.Listener += new DrumWidget.DrumListener( ScrollBarListener );
            _updateValue(iCurrentValue);

            // The title comes from whichever side is the book; if the destination is not a book,
            // the source is used.
            var item = _destination.RuneType == RunebookWidget.RuneTypes.RT_BOOK ? _destination : _source;

            var riw = item as RuneItemWidget;
            if (riw != null && null != riw.ItemDesc)
            {
                // The text from the last dot on is dropped; a name without a dot is used whole.
                int dotIndex = riw.Rune.runeBookImageName.LastIndexOf(".");
                _titleImage.ImageId = "textures/" + (dotIndex >= 0 ? riw.Rune.runeBookImageName.Substring(0, dotIndex) : riw.Rune.runeBookImageName);
                _titleText.Format(riw.ItemDesc.name);
                _titleContent.Format(riw.ItemDesc.textDescription);
                // Tooltip keys in the description resolve against this item's description and
                // rune, with no ability or credits item.
                _titleContent.Context = new ContextKeyResolver((string key, ref string value, ref bool result) => ItemTooltipHelper.OnContextParam(riw.ItemDesc, (AbilityBase)null, (SharedTypes.ItemForCredits2)null, riw.Rune, key, ref value, ref result));
            }
        }

        public void ScrollBarListener(DrumWidget theWidget, DrumEvent theEvent, object theParam)
        {
            if (theEvent == DrumEvent.Change)
            {
                // The drum passes a signed step as its parameter; the result is clamped to zero
                // through iMaxValue, so 3 + (-5) gives 0.
                int iNewValue = iCurrentValue + (int)theParam;
                if (iNewValue < 0)
                    iNewValue = 0;
                else if (iNewValue > iMaxValue)
                    iNewValue = iMaxValue;

                _updateValue(iNewValue);
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == _closeBtn)
                {
                    close();
                }
                else if (theButton == _okBuy)
                {
                    // Without a callback the confirm button does nothing and the form stays open.
                    if (null != _actionResult)
                    {
                        _actionResult.Invoke(this);
                        close();
                    }
                }
            }
        }


        protected virtual void _updateValue(int iValue)
        {
            // Only negatives are clamped here; the upper bound relies on the caller.
            iCurrentValue = iValue > 0 ? iValue : 0; 
            
            _left.Format(iMaxValue - iCurrentValue);
            _right.Format(iCurrentValue);
        }

        protected virtual void _initValues()
        {
            QuickRuneItemWidget qriw = null; //с таким будем двигать
            RuneItemWidget riw = null; //в такой будем передвигать

            // Whichever side is the book becomes riw and the other side qriw.
            if (_source.RuneType == RunebookWidget.RuneTypes.RT_BOOK)
            {
                riw = _source as RuneItemWidget;
                qriw = _destination as QuickRuneItemWidget;
            }
            else
            {
                riw = _destination as RuneItemWidget;
                qriw = _source as QuickRuneItemWidget;
            }

            int iCount = 0;
            int idelta = 0;
            // Quick-slot runes count toward the total only when they share the book item's id.
            if (qriw.RuneItem != null && riw.InventoryItem != null)
            {
                iCount = riw.InventoryItem.count;
                if (qriw.RuneItem.id == riw.InventoryItem.id)
                {
                    iCount += qriw.RuneItem.count;
                    idelta = qriw.RuneItem.count;
                }
            }
            else
            {
                _Log.Error("error in values");
            }

            // Starting split is half the total rounded up: a book count of 5 plus a matching quick
            // count of 2 gives 7, so the right starts at 4 and the left at 3.
            idelta = iCount >> 1;
            idelta += iCount % 2;

            iMaxValue = iCount;
            iCurrentValue = idelta;
        }
    }
}
