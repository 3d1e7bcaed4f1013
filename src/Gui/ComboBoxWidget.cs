/*
 * Implements a drop-down choice on top of a button. It keeps a list of item strings and a selected
 * index, shows the selected string as the button text, and opens a ListForm filled with the items
 * when pressed. When the list form deactivates, its selection is applied through SelectItem and
 * Closed is raised. Selection changes raise Changed with the new index. mPressed keeps the pressed
 * look while the list is open, and mBlocked ignores presses after a close until the next OnUpdate.
 * Drawing layers a background image, the button's own sequence and the foreground image.
 */
using UnityEngine;
using System.Collections.Generic;
using Geom2d;
using Graphics;
using Common;
using Rect = Geom2d.Rect;

namespace Gui
{

    public class ComboBoxWidget : ButtonWidget
    {
        public const string TypeName = "combobox";

        protected string mBackImageId = string.Empty;
        protected Image mBackImage = new Image();

        protected string mListFormName = string.Empty;
        protected List<string> mItems = new List<string>();
        /// <summary>
        /// -1 means nothing is selected; otherwise this is an index into mItems.
        /// </summary>
        protected int mSelectedIndex = -1;

        /// <summary>
        /// Starts true, is cleared on every OnUpdate and is set again when the list closes.
        /// MouseButtonDown does nothing while it is set.
        /// </summary>
        protected bool mBlocked = true;

        protected Size mListItemSize = Size.Empty;
        protected RectIndent mListItemTextIndent = RectIndent.Empty;
        protected bool mListItemWordWrap = false;

        protected ComboBoxListener mComboBoxListener;
        
        public ComboBoxWidget() {
            if (GetType() == typeof(ComboBoxWidget)) {
                Reset();
            }
        }

        /// <summary>
        /// Names in index order from ComboBoxWidgetAttributes.begin. The "item_*" names map to the
        /// list_item_* cases by position.
        /// </summary>
        protected static readonly string[] mAttrNames = new string[] {
            "back_image", "back_image_rows", "back_image_cols",  "list_form", "item_size", 
            "item_indent", "item_wordwrap"};

        /// <summary>
        /// Setting the id loads the image through ResourceManager and copies it into mBackImage.
        /// </summary>
        public string BackImageId { get { return mBackImageId; } set { mBackImageId = value; mBackImage.Copy(ResourceManager.Singleton.GetImage(mBackImageId)); Invalidate(); } }
        public Image BackImage { get { return mBackImage; } set { mBackImage.Copy(value); Invalidate(); } }

        public string ListFormName { get { return mListFormName; } set { mListFormName = value; } }

        public Size ListItemSize { get { return mListItemSize; } set { mListItemSize = value; } }
        public RectIndent ListItemTextIndent { get { return mListItemTextIndent; } set { mListItemTextIndent = value; } }
        public bool ListItemWordWrap { get { return mListItemWordWrap; } set { mListItemWordWrap = value; } }

        /// <summary>
        /// Reading returns the shown button text. Assigning selects the first matching item, or
        /// clears the selection when nothing matches.
        /// </summary>
        public string SelectedText { get { return base.Text; } set { SelectItem(value); } }
        public int SelectedIndex { get { return mSelectedIndex; } set { SelectItem(value); } }

        public ComboBoxListener ComboBoxListener { get { return mComboBoxListener; } set { mComboBoxListener = value; } }

        public override string GetTypeName() {
            return TypeName;
        }

        /// <summary>
        /// Copies appearance and list settings; the items and selected index are not copied.
        /// </summary>
        public override Widget Copy(Widget theWidget) {
            // базовые свойства
            base.Copy(theWidget);
            // свойства конкртеного виджета
            ComboBoxWidget aSrc = theWidget as ComboBoxWidget;
            if (aSrc != null) {
                mBackImageId = aSrc.BackImageId;
                mBackImage.Copy(aSrc.BackImage);

                mListFormName = aSrc.ListFormName;

                mListItemSize = aSrc.ListItemSize;
                mListItemTextIndent = aSrc.ListItemTextIndent;
                mListItemWordWrap = aSrc.ListItemWordWrap;
            }
            return this;
        }

        /// <summary>
        /// mWantFocus is turned on because MouseWheel acts only while the widget has focus. The
        /// item list is not cleared here.
        /// </summary>
        public override void Reset() {
            base.Reset();
            mBackImageId = string.Empty;
            mBackImage.Reset();
            mListFormName = string.Empty;
            mWantFocus = true;
            mPressed = false;
            mListItemSize = Size.Empty;
            mListItemTextIndent = RectIndent.Empty;
            mListItemWordWrap = false;
            mSelectedIndex = -1;

            WordWrap = false;
            TextHorzAlign = HorzAlign.left;
        }

        /// <summary>
        /// Uses the size of image frame 0 when there is an image, otherwise the button's own
        /// measurement.
        /// </summary>
        public override Size GetActualSize() {
            if (!mImage.IsValid) {
                return base.GetActualSize();
            }
            return mImage.GetFrameRect(0).Size;
        }

        public override Widget Clone() {
            return new ComboBoxWidget().Copy(this);
        }

        public override void OnUpdate(float theDelta) {
            base.OnUpdate(theDelta);
            mBlocked = false;
        }

        /// <summary>
        /// Draw order is the back image, then the button's local sequence shifted to the world
        /// position, then the foreground image on top. Capacity is raised first so the whole local
        /// sequence fits without repeated growth.
        /// </summary>
        public override void OnUpdateSequence() {
            // фоновая картинка теперь определяет рамку целиком
            if (mBackImage != null && mBackImage.IsValid) {
                Sequencer.PushImage(mSequence, WorldRect, mBackImage, GetBackStateRect(mState));
            }

            // текст должен быть прорисован за фоновой картинкой, но в отдельном глубинном слое
            if (mLocalSequence.Count > mSequence.Capacity) {
                mSequence.Capacity = mLocalSequence.Count;
            }
            Sequencer.Push(mSequence, mLocalSequence, mWorldPosition);

            if (mImage != null && mImage.IsValid) {
                Sequencer.PushImage(mSequence, WorldRect, mImage, GetStateRect(mState));
            }
        }

        /// <summary>
        /// Does nothing while blocked or disabled, or when ListForm.Show returns null. Item size
        /// and indent are passed only when set, and the font only when non-null, so the list
        /// otherwise keeps its own values. Each item is keyed by its index as a string. Opened is
        /// raised before ResizeAndPlace, so listeners see the list filled but not yet placed.
        /// </summary>
        public override void MouseButtonDown(KeyCode theKey, Vector thePos) {
            base.MouseButtonDown(theKey, thePos);
            if (mBlocked || !mWorldEnabled) {
                return;
            }
            ListForm aList = ListForm.Show(this, mListFormName);
            if (aList == null) {
                return;
            }
            mPressed = true;
            if (!mListItemSize.IsEmpty) {
                aList.ItemSize = mListItemSize;
            }
            if (!mListItemTextIndent.IsEmpty) {
                aList.ItemTextIndent = mListItemTextIndent;
            }
            if (this.Font != null) {
                aList.ItemFont = Font;
            }
            aList.ItemWordWrap = mListItemWordWrap;
            aList.Listener = new FormListener(this.ListFormEvent);

            for (int i = 0, ie = mItems.Count; i < ie; i++) {
                aList.AddItem(i.ToString(), mItems[i]);
            }
            raiseComboBoxEvent(ComboBoxEvent.Opened, aList);
            aList.ResizeAndPlace();
        }

        /// <summary>
        /// Needs focus. A negative value moves to the next item; any other value, zero included,
        /// moves to the previous one, clamped to the list ends. With 3 items, selected 2 and a
        /// negative value stays 2, while selected -1 and a positive value becomes 0. On an empty
        /// list the index ends as -1.
        /// </summary>
        public override void MouseWheel(float theValue) {
            base.MouseWheel(theValue);

            if (!mHasFocus || !mWorldEnabled) {
                return;
            }
            int aIndex = mSelectedIndex;
            if (theValue < 0) {
                aIndex++;
                if (aIndex >= mItems.Count) {
                    aIndex = mItems.Count - 1;
                }
            } else {
                aIndex--;
                if (aIndex < 0) {
                    aIndex = mItems.Count > 0 ? 0 : -1;
                }
            }
            SelectItem(aIndex);
        }

        public override void LostFocus() {
            base.LostFocus();
        }

        /// <summary>
        /// A name of the form "item" plus a digit adds a list entry, using the value as a text id
        /// for TextManager. The name is still passed on to the base. Names like "item_size" are not
        /// added because their fifth character is an underscore.
        /// </summary>
        public override bool SetAttribute(string theName, string theValue) {
            if (theName.StartsWith("item") && char.IsNumber(theName[4])) {
                AddItem(TextManager.Singleton.GetText(theValue));
            }
            return base.SetAttribute(theName, theValue);
        }

        public override int GetAttributeIndex(string theName) {
            for (int i = 0; i < mAttrNames.Length; i++) {
                if (mAttrNames[i] == theName) {
                    return (int)ComboBoxWidgetAttributes.begin + i;
                }
            }
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex) {
            if (theIndex >= (int)ComboBoxWidgetAttributes.begin &&
                theIndex < (int)ComboBoxWidgetAttributes.end) {
                return mAttrNames[theIndex - (int)ComboBoxWidgetAttributes.begin];
            }
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount() {
            return (int)ComboBoxWidgetAttributes.end - (int)ComboBoxWidgetAttributes.begin;
        }

        /// <summary>
        /// Rows and cols parse as unsigned integers; word wrap is any nonzero integer.
        /// </summary>
        public override bool SetAttribute(int theIndex, string theValue) {
            ComboBoxWidgetAttributes aIndex = (ComboBoxWidgetAttributes)theIndex;
            switch (aIndex) {
                case ComboBoxWidgetAttributes.begin:
                   BackImageId = theValue;
                    return true;
                case ComboBoxWidgetAttributes.back_image_rows:
                    mBackImage.Rows = System.Convert.ToUInt32(theValue);
                    return true;
                case ComboBoxWidgetAttributes.back_image_cols:
                    mBackImage.Cols = System.Convert.ToUInt32(theValue);
                    return true;
                case ComboBoxWidgetAttributes.list_form:
                    mListFormName = theValue;
                    return true;
                case ComboBoxWidgetAttributes.list_item_size:
                    mListItemSize = Common.Convert.ToSize(theValue);
                    return true;
                case ComboBoxWidgetAttributes.list_item_indent:
                    mListItemTextIndent = Common.Convert.ToRectIndent(theValue);
                    return true;
                case ComboBoxWidgetAttributes.list_item_wordwrap:
                    mListItemWordWrap = System.Convert.ToInt32(theValue) != 0;
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue) {
            ComboBoxWidgetAttributes aIndex = (ComboBoxWidgetAttributes)theIndex;
            switch (aIndex) {
                case ComboBoxWidgetAttributes.begin:
                    theValue = mBackImageId;
                    return true;
                case ComboBoxWidgetAttributes.back_image_rows:
                    theValue = mBackImage.Rows.ToString();
                    return true;
                case ComboBoxWidgetAttributes.back_image_cols:
                    theValue = mBackImage.Cols.ToString();
                    return true;
                case ComboBoxWidgetAttributes.list_form:
                    theValue = mListFormName;
                    return true;
                case ComboBoxWidgetAttributes.list_item_size:
                    theValue = Common.Convert.ToString(mListItemSize);
                    return true;
                case ComboBoxWidgetAttributes.list_item_indent:
                    theValue = Common.Convert.ToString(mListItemTextIndent);
                    return true;
                case ComboBoxWidgetAttributes.list_item_wordwrap:
                    theValue = mListItemWordWrap ? "1" : "0";
                    return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        /// <summary>
        /// Defaults are no back image, one row and one column, no list form, empty item size and
        /// indent, and word wrap off.
        /// </summary>
        public override bool IsDefaultAttribute(int _index) {
            ComboBoxWidgetAttributes aIndex = (ComboBoxWidgetAttributes)_index;
            switch (aIndex) {
                case ComboBoxWidgetAttributes.begin:
                    return mBackImageId == string.Empty;
                case ComboBoxWidgetAttributes.back_image_rows:
                    return mBackImage.Rows == 1;
                case ComboBoxWidgetAttributes.back_image_cols:
                    return mBackImage.Cols == 1;
                case ComboBoxWidgetAttributes.list_form:
                    return mListFormName == string.Empty;
                case ComboBoxWidgetAttributes.list_item_size:
                    return mListItemSize == Size.Empty;
                case ComboBoxWidgetAttributes.list_item_indent:
                    return mListItemTextIndent == RectIndent.Empty;
                case ComboBoxWidgetAttributes.list_item_wordwrap:
                    return !mListItemWordWrap;
            }
            return base.IsDefaultAttribute(_index);
        }

        /// <summary>
        /// mPressed keeps the Pressed look for as long as the list is open, even when the pointer
        /// is elsewhere.
        /// </summary>
        protected override ButtonState GetState() {
            if (!mWorldEnabled) {
                return ButtonState.Disable;
            }
            if ((mIsMouseDown && mIsMouseOver) || mPressed) {
                return ButtonState.Pressed;
            }
            if (mIsMouseOver) {
                return ButtonState.Active;
            }
            return ButtonState.Normal;
        }
        
        /// <summary>
        /// Handles only deactivation of the list form. The listener is detached, and if something
        /// was picked in the list it is applied and focus returns to the combo box. Closed is then
        /// raised with the form, and mBlocked holds off reopening until the next OnUpdate.
        /// </summary>
        protected void ListFormEvent(Form theForm, FormEvent theEvent, object theParam) {
            switch (theEvent) {
                case FormEvent.Deactivate:
                    mPressed = false;
                    theForm.Listener = null;
                    ListForm aList = theForm as ListForm;
                    if (aList != null && aList.SelectedIndex != -1) {
                        SelectItem(aList.SelectedIndex);
                        Manager.Singleton.SetFocus(this);
                    }
                    raiseComboBoxEvent(ComboBoxEvent.Closed, theForm);
                    mBlocked = true;
                    Invalidate();
                    break;
            }
        }

        /// <summary>
        /// Добавление строки в список.
        /// Функция возвращает индекс добавленной строки.
        /// </summary>
        /// <param name="theText">Строка</param>
        /// <returns>Индекс</returns>
        public int AddItem(string theText) {
            // The new item is last, so LastIndexOf returns Count - 1 even when an equal string
            // already exists.
            mItems.Add(theText);
            return mItems.LastIndexOf(theText);
        }

        /// <summary>
        /// Поиск строки в списке.
        /// </summary>
        /// <returns>Индекс найденной строки или -1.</returns>
        /// <param name="theText">Строка для поиска.</param>
        public int FindItem(string theText) {
            // With duplicate strings this returns the first match.
            return mItems.IndexOf(theText);
        }

        /// <summary>
        /// Удаление строки из списка по индексу.
        /// </summary>
        /// <param name="theIndex">Индекс строки для удаления.</param>
        public void RemoveItem(int theIndex) {
            // mSelectedIndex and the shown text are left unchanged.
            mItems.RemoveAt(theIndex);
        }

        /// <summary>
        /// Получение строки из списка по индексу.
        /// </summary>
        /// <param name="theIndex">Индекс строки для получения.</param>
        public string GetText(int theIndex) {
            return mItems[theIndex];
        }

        /// <summary>
        /// Удаление всех строк в списке.
        /// </summary>
        public void RemoveAllItems() {
            // The button text is left unchanged and no Changed event is raised.
            mItems.Clear();
            mSelectedIndex = -1;
        }

        /// <summary>
        /// Выбор строки по указанному значению.
        /// </summary>
        /// <param name="theText">Строка для установки.</param>
        public void SelectItem(string theText) {
            // Text that is not found gives -1, which clears the selection.
            int aIndex = FindItem(theText);
            SelectItem(aIndex);
        }

        /// <summary>
        /// Выбор строки по указанному индексу.
        /// </summary>
        /// <param name="theIndex">Индекс строки.</param>
        public void SelectItem(int theIndex) {
            // Does nothing when the index is already selected, so no event fires. Any other index
            // must be -1 or valid, because GetText uses the list indexer, which throws when the
            // index is out of range.
            if (mSelectedIndex == theIndex) {
                return;
            }
            if (theIndex != -1) {
                Text = GetText(theIndex);
            }
            else {
                Text = string.Empty;
            }
            mSelectedIndex = theIndex;

            // The event parameter is the new index, -1 when nothing is selected.
            raiseComboBoxEvent(ComboBoxEvent.Changed, mSelectedIndex);
        }

        /// <summary>
        /// Определение фактический требуемый размер для элементов списка.
        /// </summary>
        /// <returns>Размер.</returns>
        public Size GetActualItemSize() {
            // Measures each item on one unbounded line (width 9999999, no wrap), adds the item
            // text indent, and keeps the largest width and height. The result is then raised to
            // the size of image frame 0. Example: items of 80x16 and 120x16 with an indent of 4 on
            // each side give 128x24, and a 150x30 image makes it 150x30. No items and no image
            // give Size.Empty.
            Size aSize = Size.Empty;
            Size aTextSize = Size.Empty;
            for (int i = 0, ie = mItems.Count; i < ie; i++) {
                FormattedText aText = new FormattedText();
                aText.DefaultFont = Font;
                aText.Width = 9999999;
                aText.WordWrap = false;
                aText.SetText(mItems[i]);

                aTextSize = aText.GetTextSize();
                aTextSize.width += mListItemTextIndent.left + mListItemTextIndent.right;
                aTextSize.height += mListItemTextIndent.top + mListItemTextIndent.bottom;

                if (aTextSize.width > aSize.width) {
                    aSize.width = aTextSize.width;
                }
                if (aTextSize.height > aSize.height) {
                    aSize.height = aTextSize.height;
                }
            }
            if (mImage.IsValid) {
                Rect aImageRect = mImage.GetFrameRect(0);
                if (aImageRect.Width > aSize.width) {
                    aSize.width = aImageRect.Width;
                }
                if (aImageRect.Height > aSize.height) {
                    aSize.height = aImageRect.Height;
                }
            }
            return aSize;
        }

        /// <summary>
        /// Определение прямоуголника для заднего фона текущего состояния.
        /// </summary>
        /// <returns>Прямоугольник.</returns>
        /// <param name="theState">Состояние.</param>
        protected Rect GetBackStateRect(ButtonState theState) {
            // The frame is chosen by the state's numeric value; a zero-size frame for that state
            // falls back to frame 0.
            if (mBackImage == null || !mBackImage.IsValid) {
                return Rect.Empty;
            }
            Rect aRect = mBackImage.GetFrameRect((uint)theState);
            if (aRect.Width == 0 || aRect.Height == 0) {
                return mBackImage.GetFrameRect(0);
            }
            return aRect;
        }

        /// <summary>
        /// The form is notified before the listener, and either may be absent.
        /// </summary>
        public void raiseComboBoxEvent(ComboBoxEvent comboBoxEvent, object eventParam) {
            if (form != null) {
                form.OnComboBoxEvent(this, comboBoxEvent, eventParam);
            }
            if (ComboBoxListener != null) {
                ComboBoxListener(this, comboBoxEvent, eventParam);
            }
        }

    } // ComboBoxWidget class

} // Gui namespace
