/*
 * Shows a splash image while making sure the Android main expansion file is present, then loads
 * the startup scene. OnGUI draws the image on every GUI event and asks GooglePlayDownloader for
 * the storage path. If the main file already exists it loads the scene at once; otherwise it
 * starts a single download plus a polling coroutine.
 */
using UnityEngine;
using System.Collections;

//only for android build
public class DownloadObbScene : MonoBehaviour
{
    string expPath, logtxt;
    string nextScene = "startup";
    bool downloadStarted = false;

    [SerializeField]
    Texture image;
    float x = 1024, y = 768;

    void Awake()
    {
        // Scales the image to the screen height and keeps its aspect ratio using integer
        // arithmetic: a 2048x1536 image on a 768-high screen gives width 1024.
        x = image.width*Screen.height/image.height;
        y = Screen.height;
    }

    void Start()
    {
        // Keeps the screen awake while the download runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void OnGUI()
    {
        GUI.DrawTexture(new Rect((Screen.width-x)/2, (Screen.height-y)/2, x, y), image);

        if (!GooglePlayDownloader.RunningOnAndroid())
        {
            GUI.Label(new Rect(10,10,Screen.width-10,20), "Use GooglePlayDownloader only on Android device!");
            return;
        }

        expPath = GooglePlayDownloader.GetExpansionFilePath();
        if (expPath == null)
        {
            GUI.Label(new Rect(10,10,Screen.width-10,20), "External storage is not available!");
        }
        else
        {
            string mainPath  = GooglePlayDownloader.GetMainOBBPath(expPath);
            string patchPath = GooglePlayDownloader.GetPatchOBBPath(expPath);

            if (mainPath == null)
            {
                // OnGUI runs several times per frame, so this flag limits the fetch and the
                // coroutine to one start.
                if(!downloadStarted)
                {
                    GooglePlayDownloader.FetchOBB();
                    StartCoroutine(loadLevel());
                    downloadStarted = true;
                }
            }
            else
            {
                Application.LoadLevel(nextScene);
            }
        }
    }

    IEnumerator loadLevel()
    {
        string mainPath;

        // Checks every half second until the main file path is available, then loads the next
        // scene.
        do{
            yield return new WaitForSeconds(0.5f);
            mainPath  = GooglePlayDownloader.GetMainOBBPath(expPath);
        }
        while (mainPath == null);

        Application.LoadLevel(nextScene);
    }
}
