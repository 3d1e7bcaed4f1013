/*
 * Captcha prompt. show activates the form, keeps the image address and the reply callback, and
 * starts a download coroutine on GameCore. OK sends the typed code to the callback as a single
 * CaptchaCode post pair, and the update button downloads a new image. The close button or a failed
 * download restarts the application.
 */
using System.Collections;
using System.Collections.Generic;
using Graphics;
using UnityEngine;


using Common;

namespace Gui
{
    public class CaptchaForm : Form
    {
        public const string TypeName = "CaptchaForm";

        [Widget.BindWidget("btnOk")]
        protected ButtonWidget _btnOk;

        [Widget.BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;

        [Widget.BindWidget("updateBtn")]
        protected ButtonWidget _updateBtn;

        [Widget.BindWidget("imgCaptcha")]
        protected ImageWidget _imgCaptcha;

        [Widget.BindWidget("txtCaptcha")]
        protected EditWidget _txtCaptcha;

        private authCallback callback;
        private string url;

        public CaptchaForm()
        {
            if (GetType() == typeof(CaptchaForm))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent != ButtonEvent.Click)
                return;

            if (theButton == _btnOk)
            {
                List<PostParamPair> data = new List<PostParamPair>();
                // The callback receives exactly one pair holding the text as typed.
                data.Add(new PostParamPair("CaptchaCode", _txtCaptcha.Text));
                if (callback != null)
                {
                    callback(data);
                }
                else
                {
                    UnityEngine.Debug.LogError("Captcha: callback is null");
                }
                
            }
            else if (theButton == _updateBtn)
            {
                // Downloads again from the address stored by show.
                updateCaptcha(url);
            }
            else if(theButton == _closeBtn)
            {
                close();
                // Closing the captcha restarts the whole application, not just this form.
                GameCore.instance.RestartApplication("YES");
            }
        }

        /// <summary>
        ///  открытие окна капчи
        /// </summary>
        /// <param name="url"> url с картинкой каптчи</param>
        /// <param name="callback"> Ответ пользователя на капчу</param>
        /// <returns></returns>
        public static CaptchaForm show(string url, authCallback callback)
        {
            CaptchaForm form = Manager.Singleton.ActivateForm(TypeName, true) as CaptchaForm;
            form.callback = callback;
            form.url = url;
            form.updateCaptcha(url);
            return form;
        }

        public void updateCaptcha(string url)
        {
            // The download runs as a coroutine started on GameCore.instance.
            GameCore.instance.StartCoroutine(getCaptcha(url));
        }

        private void updateCaptcha(Texture2D captcha)
        {
            _imgCaptcha.Image = new Image(captcha);
            // The typed answer is cleared whenever a new image arrives.
            _txtCaptcha.Text = string.Empty;
        }

        private IEnumerator getCaptcha(string url)
        {
            // Waits one frame before starting the request.
            yield return null;

            // The address is unescaped before the request is made.
            WWW www = new WWW(WWW.UnEscapeURL(url));
            yield return www;

            // The image is accepted only with no error and both sides larger than 8 pixels; an
            // 8×40 texture, for example, is treated as a failure.
            if (string.IsNullOrEmpty(www.error) && www.texture.width > 8 && www.texture.height > 8)
            {
                updateCaptcha(www.texture);
            }
            else
            {
                Debug.LogError("CaptchaForm: error while downloading captcha image " + www.error + "\n" + www.text);
                // Failure dialog whose only button restarts the application.
                InfoMessageForm frm = Gui.InfoMessageForm.show();
                frm.init(
                    InfoMessageForm.DialogMode.OkOnly,
                    InfoMessageForm.BackType.Princess,
                    delegate(InfoMessageForm.InfoButton button)
                    {
                        GameCore.instance.RestartApplication("YES");
                    },
                    null);
                frm.setTitle("MT_CaptchaNotDownloadedCaption");
                frm.setText("MT_CaptchaNotDownloadedText");
            }
        }

        public void close()
        {
            // Deactivates this instance instead of looking it up by type name.
            Manager.Singleton.DeactivateForm(this);
        }

        public delegate void authCallback(List<PostParamPair> data);
    }
}
