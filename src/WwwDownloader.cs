using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// On web player and mobile, and for an http(s) url anywhere, the file is fetched by coroutine.
/// Elsewhere it is read synchronously from Application.dataPath + url, so the callback runs
/// before download returns.
/// </summary>
public class WwwDownloader : MonoBehaviour
{
    public byte[] data {get; private set;}
    public void download(string url)
    {
        download(url, null);
    }

    public void download(string url, Action<byte[]> callback)
    {
        if (Application.isWebPlayer || Tablet.isMobile || url.StartsWith("http://") || url.StartsWith("https://"))
        {
            // Appends the current tick count so each request URL differs. URLs that already have a
            // query are left unchanged.
            if (!url.Contains("?"))
                url += "?" + DateTime.Now.Ticks.ToString();

            StartCoroutine(_downloadingCoroutine(url
                                                    ,callback));
        }// if
        else
        {
            string newUrl = Application.dataPath + url;
            if (File.Exists(newUrl))
            {
                using (Stream stream = File.OpenRead(newUrl))
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                }
                if ( callback != null)
                {
                    callback(data);
                }
            }
            else
            {
                // data keeps its previous value and the callback is never called.
                Debug.LogWarning("File not found: " + newUrl);
            }
        }
    }

    private IEnumerator _downloadingCoroutine(string url, Action<byte[]> callback)
    {
        WWW www = new WWW(url);
        yield return www;
        data = www.bytes;
        if (callback != null)
            callback(data);
    }
}
