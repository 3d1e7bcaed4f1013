/*
 * Confirmation dialog with Ok and Cancel that reports the choice to a callback and then always
 * closes itself. show fills the content with a name and level; showAskNewGame switches title and
 * content to fixed text ids for starting a new game.
 */
using System;
using UnityEngine;
using static Gui.Widget;
using Common;
using Logic;
using SharedTypes;


namespace Gui
{
public class FBSureAccountForm : Form
{
    // Forms constants
    public new const string TypeName = "FBSureAccountForm";

    public enum FormResults
    {
        Cancel,
        Ok
    }

    public FormResults FormResult
    {
        get { return _formResult; }
    }

    // Widgets
    // Buttons
    [Widget.BindWidget("btnOk")]
    protected ButtonWidget _btnOk = null;
    /// <summary>
    /// Cancel is bound to the widget named "btnFacebook".
    /// </summary>
    [Widget.BindWidget("btnFacebook")]
    protected ButtonWidget _btnCancel = null;

    [Widget.BindWidget("txtContent")]
    protected RichTextWidget _txtContent = null;
    [Widget.BindWidget("txtTitle")]
    protected RichTextWidget _txtTitle = null;


    private System.Action<FBSureAccountForm> _activate;

    // Other
    protected FormResults _formResult;

    public FBSureAccountForm()
    {
        if (GetType() == typeof(FBSureAccountForm))
        {
            Reset();
        }
    }
    
    public override string GetTypeName() { return TypeName; }

    public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
    {
        base.OnButtonEvent(theButton, theEvent, theParam);
        if (theEvent != ButtonEvent.Click) return;

        // The callback runs before close, so it sees FormResult already set and the form still
        // active.
        if (_btnOk == theButton)
        {
            _formResult = FormResults.Ok;
            if(_activate != null)
                _activate(this);
        }

        if (_btnCancel == theButton)
        {
            _formResult = FormResults.Cancel;
            if(_activate != null)
                _activate(this);
        }

        // Every click closes the form, including clicks that reached no callback.
        close();
    }

    public static FBSureAccountForm show(string name, string level, Action<FBSureAccountForm> activate)
    {
        FBSureAccountForm form = Manager.Singleton.ActivateForm(TypeName) as FBSureAccountForm;
        if (form != null)
        {
            form._activate = activate;
            // The content text takes the name and level as format arguments.
            form._txtContent.Format(name, level);
        }
        return form;
    }

    public static FBSureAccountForm showAskNewGame(Action<FBSureAccountForm> activate)
    {
        FBSureAccountForm form = Manager.Singleton.ActivateForm(TypeName) as FBSureAccountForm;
        if (form != null)
        {
            form._txtContent.TextId = "FBSureAccountFormTextDelAcc";
            form._txtTitle.TextId = "FBSureAccountFormTitleNewGame";
            form._activate = activate;
        }
        return form;
    }

    public void close()
    {
        Manager.Singleton.DeactivateForm(GetTypeName());
    }
}

} // namespace Gui
