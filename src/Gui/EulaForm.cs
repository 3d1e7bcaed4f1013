/*
 * Displays the licence agreement text and stores acceptance in PlayerPrefs. On activation LoadText
 * loads the Russian or English text resource by game language and, depending on the stored flag,
 * shows either a close button or an accept checkbox that reveals the close button once ticked.
 * Ticking writes the flag at once, so Cancel has to reset it, and closing after a first acceptance
 * reports to Tablet.OnEulaClose.
 */
using System;
using UnityEngine;
using static Gui.Widget;
using Common;
using Logic;

namespace Gui
{
public sealed class EulaForm : Form
{
  public new const string TypeName = "EulaForm";

  // //////////////////////////////////
  // -- --Static methods--
  public EulaForm()
  {
    if (GetType() == typeof(EulaForm))
    {
      Reset();
    }
  }

  public override string GetTypeName() { return TypeName; }

  public static bool eulaRead 
  { 
      // A missing key reads as "NO", so the agreement counts as unread on a fresh install.
      get { return PlayerPrefs.GetString(PREFS_VALUE_NAME, "NO") == "YES"; }
      set
      {
          PlayerPrefs.SetString(PREFS_VALUE_NAME, value ? "YES" : "NO");
          // Saved right away, so the choice persists even if the form is never closed.
          PlayerPrefs.Save();
      }
  }

  public static void tryShow()
  {
      EulaForm form = Manager.Singleton.ActivateForm(TypeName) as EulaForm;
      if (form != null)
      {
          form.init();
      }
      else
      {
          Debug.LogError("\nEulaForm: create falture!");
      }
  }

  // -- --Methods--

  public void init()
  {
  }

  public void close()
  {
    Manager.Singleton.DeactivateForm(this);
  }

  // -- --Gui.Form implementarion--
  public override void OnActivate()
  {
    base.OnActivate();
    LoadText();
  }

  // -- --Private methods--

  private void LoadText()
  {
      string eulaDocName;
      // Only the exact code "ru" selects the Russian text; every other language gets English.
      if (GameCore.gameLanguage == "ru")
          eulaDocName = EULA_FILE_RU;
      else
          eulaDocName = EULA_FILE_EN;

      TextAsset eulaTxtFile = Resources.Load(eulaDocName) as TextAsset;
      if (eulaTxtFile == null)
      {
          Debug.LogError("File '" + eulaDocName + "' not found");
          // A missing resource is reported in the text panel itself instead of leaving it empty.
          _textEula.Text = "File '" + eulaDocName + "' not found";
      }
      else
          _textEula.Text = eulaTxtFile.text;

      Manager.Singleton.SetFocus(_textEula);
      // Snapshot of the flag at load time; later checkbox clicks change eulaRead but not this
      // field, which tells Cancel and Close whether this is a first acceptance.
      IsEulaAccept = eulaRead;
      if (IsEulaAccept)
      {
          _btnClose.TextId = "MT_EulaForm_Close";
          _btnClose.Visible = true;
          _cbxAccept.Visible = false;
      }
      else
      {
          _btnClose.TextId = "MT_EulaForm_Accept";
          _btnClose.Visible = false;
          _cbxAccept.Visible = true;
      }
  }

  // -- --GUI event handlers--
  public void OnPanelEvent(PanelWidget theWidget, PanelEvent theEvent, System.Object param)
  {
      if (theWidget == null) return;

      if (theEvent == PanelEvent.MouseEnter)
      {
          Manager.Singleton.SetFocus(theWidget);
      }
  }

  public override void OnCheckboxEvent(CheckboxWidget theCheckBox, CheckboxEvent theEvent)
  {
      base.OnCheckboxEvent(theCheckBox, theEvent);
      if (theCheckBox == _cbxAccept && theEvent == CheckboxEvent.Changed)
      {
          // The accept button shows only while the box is ticked, and the stored flag follows the
          // box immediately.
          _btnClose.Visible = _cbxAccept.Checked;
          eulaRead = _cbxAccept.Checked;
      }
  }

  public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
  {
    base.OnButtonEvent(theButton, theEvent, theParam);
    if (theEvent != ButtonEvent.Click) return;

    if (theButton == _btnCancel)
    {
        // Undoes a tick that was never confirmed; an agreement accepted earlier is left untouched.
        if (!IsEulaAccept)
        {
            eulaRead = false;
        }
        close();
    }
    else if (theButton == _btnClose)
    {
        close();
        if (!IsEulaAccept)
        {
            // Only a first acceptance notifies Tablet, after the form has been closed.
            global::Tablet.instance.OnEulaClose(true);
        }
    }
  }

  // -- --Private fields--
  const string _resFolder = "login/";
  const string PREFS_VALUE_NAME = "eula_read";
  const string EULA_FILE_RU = "data/eula/eulaRU";
  const string EULA_FILE_EN = "data/eula/eulaEN";

  // Widgets

    [Widget.BindWidget("textEula")]
    RichTextWidget _textEula = null;

    [Widget.BindWidget("btnClose")]
    ButtonWidget _btnClose = null;

    [Widget.BindWidget("globalCloseBtn")]
    ButtonWidget _btnCancel = null;

    [Widget.BindWidget("cbxAccept")]
    private CheckboxExWidget _cbxAccept = null;

    bool IsEulaAccept = false;

}

} // namespace Gui
