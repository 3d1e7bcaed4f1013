/*
 * Downloads one asset bundle in a coroutine and exposes its loading, loaded and failed flags and
 * its progress for polling. GetResource resets the state and fetches the URL built by GetUrl. On
 * success it keeps the bundle and registers it under its path; on failure it sets the failed flag
 * and queues an error dialog. The object accessors read from the kept bundle, so they need a
 * successful GetResource first.
 */
using System;
using System.Collections;

using Common;

using UnityEngine;

namespace Common
{
    public class RemoteResource
    {
        const string _assetBundlesPath = "unityapp/assetbundles/";

        private UnityEngine.WWW _downloader = null;
        bool _is_loading = false;
        bool _is_loaded = false;
        bool _is_failed = false;

        float _progress = 0.0f;
        AssetBundle _assetBundle = null;
        /// <summary>
        /// An empty path means the loaded bundle is not registered with the resources manager.
        /// </summary>
        string _path = "";

        public RemoteResource(string path)
        {
            _path = path;
        }

        public UnityEngine.Object GetMainResourceObject()
        {
            return _assetBundle.mainAsset;
        }

        public UnityEngine.Object GetResourceObjectByName(string name, bool showError)
        {
            // Checking Contains first makes a missing name return null, with an error logged only
            // when showError is set.
            if (_assetBundle.Contains(name))
            {
                return _assetBundle.Load(name);
            }

            if (showError == true)
            {
                Debug.LogError("Cant find resource " + name);
            }
            return null;
        }

        public bool IsLoading()
        {
            return _is_loading;
        }

        public bool IsLoaded()
        {
            return _is_loaded;
        }

        public bool IsFailed()
        {
            return _is_failed;
        }

        public float GetProgress()
        {
            return _progress;
        }

        void _reset()
        {
            _downloader = null;
            _is_loading = false;
            _is_loaded = false;
            _is_failed = false;
            _progress = 0.0f;
            _assetBundle = null;
        }

        public static string GetUrl(string res_name)
        {
            // The extension is added before the scheme test, so a full URL comes back with
            // ".unity3d" appended; any other name goes to Tablet.GetUrlForTablet without the
            // extension.
            string url = res_name + ".unity3d";

            if(url.StartsWith("file://") || url.StartsWith("http://") || url.StartsWith("https://"))
            {
                return url;
            }

            url = Tablet.GetUrlForTablet(res_name);

            return url;            
        }
        public IEnumerator GetResource(string res_name)
        {
            // Resetting first makes a repeated call start from clean flags, with no result left
            // over from an earlier attempt.
            _reset();
            _is_loading = true;
            if (Application.isWebPlayer == true && GameCore.isCachingEnabled())
            {
                // LoadFromCacheOrDownload keys the cache on the version integer, so a cached copy
                // is reused until that number changes.
                _downloader = UnityEngine.WWW.LoadFromCacheOrDownload(GetUrl(res_name), VersionNumber.getVersionInt());
            }
            else
            {
                if (Tablet.isEditor)
                {
                    // In the editor a plain WWW request is used, so the cache is not involved.
                    _downloader = new WWW(GetUrl(res_name));
                }
                else
                {
                    _downloader = UnityEngine.WWW.LoadFromCacheOrDownload(GetUrl(res_name), VersionNumber.getVersionInt());
                    _downloader.threadPriority = ThreadPriority.Low;
                }
            }
            
            while (!_downloader.isDone)
            {
                // Values of 1 are not copied while the download runs; _progress reaches 1.0 only
                // at the end, after both success and failure.
                if (_downloader.progress < 1.0f)
                {
                    _progress = _downloader.progress;
                }
                yield return null;
            }

            _assetBundle = _downloader.assetBundle;
            _downloader.Dispose();
            _downloader = null;

            if (_assetBundle!= null)
            {
                _is_loaded = true;
                _is_loading = false;
                if (string.IsNullOrEmpty(_path) == false)
                {
                    GameCore.getResourcesEx().AddAssetBundle(_path, _assetBundle);
                }
            }
            else
            {
                _is_failed = true;
                _is_loading = false;

                //показываем сообщение об ошибке.
                if (GameCore.getSession() != null)
                {
                    // The task is queued first, and its title and text keys are set afterwards on
                    // the same instance; without a session no dialog is queued and only the log
                    // line is written.
                    Logic.InfoMessageTask показатьСообщение = new Logic.InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess);
                    GameCore.getSession().addTask(показатьСообщение);
                    показатьСообщение.setTitle("MT_Error");
                    показатьСообщение.setText("MT_CantLoadBundle", res_name);
                }

                UnityEngine.Debug.Log("Cant load resource " + res_name);
            }
            _progress = 1.0f;
        }
    }
}
