using System;

namespace Gui
{
    /// <summary>
    /// The book of the hero: a spellbook page (SpellbookWidget) and a runebook page
    /// (RunebookWidget), one shown at a time, switched by the two tab buttons. The shown page sets
    /// the form title. Only one instance is open at a time, held in the static Form.
    /// </summary>
    public class SpellbookForm : Form
    {
        public new const string TypeName = "SpellbookForm";

        public enum BookTabs
        {
            Spellbook,
            Runebook,
        }

        private static SpellbookForm _form = null;

        [Widget.BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;

        [Widget.BindWidget("title")]
        protected RichTextWidget _title;

        [Widget.BindWidget("spellbookTabBtn")]
        protected ButtonWidget _spellbookTabBtn;

        [Widget.BindWidget("runebookTabBtn")]
        protected ButtonWidget _runebookTabBtn;

        [Widget.BindWidget("spellbookWidget")]
        protected SpellbookWidget _spellbookWidget;

        [Widget.BindWidget("runebookWidget")]
        protected RunebookWidget _runebookWidget;

        private BookTabs _activeTab = BookTabs.Spellbook;

        public static SpellbookForm Form
        {
            get { return _form; }
            private set { _form = value; }
        }

        public SpellbookWidget spellbookWidget
        {
            get { return _spellbookWidget; }
        }

        public SpellbookForm()
        {
            if (GetType() == typeof(SpellbookForm))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Opens the book on the given page. When the book is already open on that page it is
        /// closed and null is returned; open on the other page, it switches to this one.
        /// </summary>
        public static SpellbookForm Show(BookTabs iType)
        {
            if (_form == null)
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as SpellbookForm;
                if (_form != null)
                {
                    _form._spellbookWidget.Init();
                    _form._showTab(iType);
                    Goto.GotoManager.instance.onShowSpellbookForm(_form);
                }
                return _form;
            }
            if (_form._activeTab == iType)
            {
                Close();
                return null;
            }
            _form._showTab(iType);
            return _form;
        }

        public static void Close()
        {
            if (_form != null)
                Manager.Singleton.DeactivateForm(_form);
        }

        /// <summary>
        /// Shows the text of textId as the title of the open book; nothing happens while it is
        /// closed.
        /// </summary>
        public static void setFormTitle(string textId)
        {
            if (_form != null && _form._title != null)
                _form._title.TextId = textId;
        }

        /// <summary>
        /// The server accepted a spell upgrade: the open book redraws that spell.
        /// </summary>
        public static void upgradeSpell(uint abilityId, uint level)
        {
            if (_form != null)
                _form._spellbookWidget.upgradeSpell(abilityId, level);
        }

        /// <summary>
        /// The inventory changed: the open book reloads its scrolls and runes.
        /// </summary>
        public static void updateItems()
        {
            if (_form != null)
            {
                _form._spellbookWidget.updateItems();
                _form._runebookWidget.updateItems();
            }
        }

        public override void OnDeactivate()
        {
            _form = null;
            base.OnDeactivate();
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent != ButtonEvent.Click)
                return;

            if (theButton == _closeBtn)
                Close();
            else if (theButton == _spellbookTabBtn)
                _showTab(BookTabs.Spellbook);
            else if (theButton == _runebookTabBtn)
                _showTab(BookTabs.Runebook);
        }

        private void _showTab(BookTabs tab)
        {
            _activeTab = tab;
            _spellbookWidget.Visible = tab == BookTabs.Spellbook;
            _runebookWidget.Visible = tab == BookTabs.Runebook;
            // The tab of the shown page is pressed and cannot be clicked again.
            _spellbookTabBtn.Enabled = tab != BookTabs.Spellbook;
            _runebookTabBtn.Enabled = tab != BookTabs.Runebook;

            if (tab == BookTabs.Spellbook)
                _spellbookWidget.setFormTitle();
            else
                _runebookWidget.setFormTitle();
        }
    }
}
