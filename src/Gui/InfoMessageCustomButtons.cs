/*
 * Base for custom button panels in an InfoMessageForm: bindCustom stores the owning form, and
 * _closeForm closes it once bound.
 */
namespace Gui {
    public abstract class InfoMessageCustomButtons : CustomWidget {
        private InfoMessageForm _infoForm;
        public abstract void updateGUIState();

        protected InfoMessageCustomButtons() {
        }

        public void bindCustom(InfoMessageForm parentForm) { _infoForm = parentForm; }

        protected void _closeForm() {
            if(_infoForm != null)
                _infoForm.customClose();
        }
    }
}
