/*
 * Asks a yes or no question; Yes closes the form and calls LoginForm.tryShowJointMode, any other
 * clicked button records No and closes. The answer stays readable through FormResult.
 */
using System;
using UnityEngine;
using static Gui.Widget;
using Common;
using Logic;
using SharedTypes;


namespace Gui
{
public class FBActivateForm : Form
{
  // Forms constants
  public new const string TypeName = "FBActivateForm";

  public enum FormResults
  {
      Yes,
      No
  }

  public FormResults FormResult
  {
      get { return _formResult; }
  }
  
  // Widgets
  // Buttons
  [Widget.BindWidget("btnYes")]
  protected ButtonWidget _btnYes = null;
  [Widget.BindWidget("btnNo")]
  protected ButtonWidget _btnNo = null;
    

  // Other
  protected FormResults _formResult = FormResults.No;


  public FBActivateForm()
  {
    if (GetType() == typeof(FBActivateForm))
    {
      Reset();
    }
  }

  public override string GetTypeName() { return TypeName; }
  
  public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
    {
        base.OnButtonEvent(theButton, theEvent, theParam);
        if (theEvent != ButtonEvent.Click) return;

        // Any clicked button other than btnYes counts as No.
        if (theButton == _btnYes)
        {
            _formResult = FormResults.Yes;
            close();
            // Joint mode is offered only after this form has been closed.
            LoginForm.tryShowJointMode();
        }
        else
        {
            _formResult = FormResults.No;
            close();
        }
    }

    public static FBActivateForm show(Action<FBActivateForm> activate)
    {
      FBActivateForm form = Manager.Singleton.ActivateForm(TypeName) as FBActivateForm;
      return form;
    }

    public void close()
    {
      // Deactivates by type name rather than by instance.
      Manager.Singleton.DeactivateForm(GetTypeName());
    }
}

} // namespace Gui
