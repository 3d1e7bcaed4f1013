/*
 * Lets the player choose between a local account and a social network account, each shown with
 * name and level. show stores the caller's callback; picking an account opens FBSureAccountForm,
 * and only a confirmation there calls the callback and closes this form, while cancel calls the
 * callback but leaves the form open. SetPlayerDataSN and SetPlayerDataLocal store the names and
 * levels the confirmation reads, so they need to run before the player clicks.
 */
using System;
using UnityEngine;
using static Gui.Widget;
using Common;
using Logic;
using SharedTypes;


namespace Gui
{
public class FBSelectAccountForm : Form
{
    // Forms constants
    public new const string TypeName = "FBSelectAccountForm";

    public enum FormResults
    {
        Cancel,
        Local,
        Facebook
    }

    public FormResults FormResult
    {
        get { return _formResult; }
    }

    // Widgets
    // Buttons
    [Widget.BindWidget("btnLocal")]
    protected ButtonWidget _btnLocal = null;
    [Widget.BindWidget("btnFacebook")]
    protected ButtonWidget _btnFacebook = null;
    [Widget.BindWidget("globalCloseBtn")]
    protected ButtonWidget _btnCancel = null;
    
    // Other
    [Widget.BindWidget("imgUserIcon")]
    protected ImageWidget _imgUserIcon = null;

    [Widget.BindWidget("txtTitle")]
    protected RichTextWidget _txtTitle = null;

    [Widget.BindWidget("txtContent")]
    protected RichTextWidget _txtContent = null;

    [Widget.BindWidget("txtBtnLocTitle")]
    protected RichTextWidget _txtBtnLocTitle = null;


    /// <summary>
    /// Caller callback; when null, clicks only record FormResult and open no confirmation.
    /// </summary>
    private System.Action<FBSelectAccountForm> _activate;

    /// <summary>
    /// Holds Cancel, the first enum value, until a button is clicked.
    /// </summary>
    protected FormResults _formResult;

    private string _userNameSN;
    private string _userNameLocal;

    private int _userLevelSN;
    private int _userLevelLocal;

    public FBSelectAccountForm()
    {
        if (GetType() == typeof(FBSelectAccountForm))
        {
            Reset();
        }
    }
    
    public override string GetTypeName() { return TypeName; }

    public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
    {
        base.OnButtonEvent(theButton, theEvent, theParam);
        if (theEvent != ButtonEvent.Click) return;

        if (theButton == _btnLocal)
        {
            _formResult = FormResults.Local;
            if(_activate != null)
            {
                // The confirmation gets the name cut with a limit of 34, where the buttons use 14.
                string lastName = Helper.getEllipsisWidgetText(34, _userNameLocal, false, 0);
                FBSureAccountForm.show(lastName, _userLevelLocal.ToString(), delegate(FBSureAccountForm result)
                {
                    if(result.FormResult == FBSureAccountForm.FormResults.Ok)
                    {
                        // The callback receives this selection form, not the confirmation form,
                        // and this form then closes itself.
                        _activate(this);
                        close();
                    }
                });
            }
        }
        else if (theButton == _btnFacebook)
        {
            _formResult = FormResults.Facebook;
            if(_activate != null)
            {
                string lastName = Helper.getEllipsisWidgetText(34, _userNameSN, false, 0);
                FBSureAccountForm.show(lastName, _userLevelSN.ToString(), delegate(FBSureAccountForm result)
                {
                    if(result.FormResult == FBSureAccountForm.FormResults.Ok)
                    {
                        _activate(this);
                        close();
                    }
                });
            }
        }
        else if(theButton == _btnCancel)
        {
            // Cancel reports to the callback but does not close the form here.
            _formResult = FormResults.Cancel;
            if(_activate != null)
                _activate(this);
        }
    }

    public static FBSelectAccountForm show(Action<FBSelectAccountForm> activate)
    {
        FBSelectAccountForm form = Manager.Singleton.ActivateForm(TypeName) as FBSelectAccountForm;
        if (form != null)
        {
            // The callback is stored only when activation produced a form; otherwise null is
            // returned.
            form._activate = activate;
        }
        return form;
    }

    public void close()
    {
        Manager.Singleton.DeactivateForm(GetTypeName());
    }

	public void SetAvatar(Graphics.Image avatarImage)
	{
		_imgUserIcon.Image = avatarImage;
	}

    public void SetPlayerDataSN(SocialNetworkUserData userData, int level)
    {
        // The full name is kept for the confirmation; the button shows a shortened copy.
        _userNameSN = userData.first_name + " " + userData.last_name;
        _txtTitle.Format(_userNameSN);
        _userLevelSN = level;
        string lastName = Helper.getEllipsisWidgetText(14, _userNameSN, false, 0);
        _btnFacebook.Format(lastName, _userLevelSN);
    }

    public void SetPlayerDataLocal(string userName, int level, bool isGCAccount)
    {
        _userLevelLocal = level;
        _userNameLocal = userName;

        // With isGCAccount the name is shown uncut with the GC title; otherwise it is shortened
        // with the GA title.
        if (isGCAccount)
        {
            _btnLocal.Format(_userNameLocal, level);
            _txtBtnLocTitle.TextId = "FBSelectAccountFormLocalTitleGC";
        }
        else
        {
            _btnLocal.Format(Helper.getEllipsisWidgetText(14, _userNameLocal, false, 0), level);
            _txtBtnLocTitle.TextId = "FBSelectAccountFormLocalTitleGA";
        }
    }
}

} // namespace Gui
