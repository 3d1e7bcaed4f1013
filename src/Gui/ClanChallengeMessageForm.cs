/*
 * Plain message popup: show activates it by type name, setMessage formats the given arguments into
 * the message text, and a button click closes it.
 */
using UnityEngine;
using Common.Logger;
namespace Gui
{
   public sealed class ClanChallengeMessageForm : Form
   {
       public const string TypeName = "ClanChallengeMessageForm";
       [BindWidget("globalCloseBtn")]
       private ButtonWidget _closeBtn = null;
       [BindWidget("message")]
       private RichTextWidget _message = null;
       public ClanChallengeMessageForm()
       {
           Reset();
       }

       public override string GetTypeName()
       {
           return TypeName;
       }

       public static ClanChallengeMessageForm show()
       {
           ClanChallengeMessageForm form = Manager.Singleton.ActivateForm(TypeName, true) as ClanChallengeMessageForm;
           return form;
       }
       public void close()
       {
           Manager.Singleton.DeactivateForm(GetTypeName());
       }
       public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
       {
           base.OnButtonEvent(theButton, theEvent, theParam);

           // The button is not checked, so a click on any button bound to this form closes it.
           if (theEvent == ButtonEvent.Click)
           {
               close();
           }
       }

       /// <summary>
       /// Call on the form returned by show; the arguments are passed to the rich text's Format
       /// unchanged.
       /// </summary>
       public void setMessage(params object[] args)
       {
           _message.Format(args);
       }
   }
}
