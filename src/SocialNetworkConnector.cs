/*
 * Sends numbered calls to a browser-side social network API and returns a connection object that a
 * coroutine fills in once the matching response arrives. SNCall raises a shared id counter, sends
 * the call along with this object's scene path, and starts polling. SNResponse parses a JSON reply
 * into a table keyed by the id's text, and SNGetResponse removes each entry as it reads it.
 */
using System;
using System.Collections;
using UnityEngine;
using Jayrock.Json;

public class SocialNetworkConnection {
    public bool complete;
    public string response;
    private SocialNetworkConnector _connector;
    private long _id;

    public SocialNetworkConnection (SocialNetworkConnector connector, long id)
    {
        _connector = connector;
        _id = id;
    }

    /// <summary>
    /// Polls every 0.1 seconds until a response exists for this id; if none ever arrives, complete
    /// stays false until the coroutines are stopped.
    /// </summary>
    public IEnumerator Complete ()
    {
        string res = _connector.SNGetResponse(_id);
        while (res == null)
        {
            yield return new WaitForSeconds(0.1f);
            res = _connector.SNGetResponse(_id);
        }
        this.response = res;
        complete = true;
    }
}

public class SocialNetworkConnector : MonoBehaviour {
    private long _id;
    public bool debug = true;
    private Hashtable _responses = new Hashtable();
    private string _requestLog = string.Empty;
    
    void ExternalCall(string functionName, string callerName, string fname, object[] args, long id)
    {
        string response = FacebookApi.ExternalCall("FBCall", callerName, fname, args, id);
        SNResponse(response);
    }
	
    public void Start ()
    {
        _requestLog = "Requests\n";
        Application.ExternalCall("FBstopTimerToSizeToContent");
    }
	
    public void Log (string str)
    {
        if (debug)
        {
            _requestLog = _requestLog + "\n" + str;
            // Keeps only the last 800 characters so the log cannot grow without bound.
            if (_requestLog.Length > 800)
                _requestLog = _requestLog.Substring(_requestLog.Length - 800);
            Debug.Log(str);
        }
    }
	
    public SocialNetworkConnection SNCall (string fname, params object[] args)
    {
        ++_id;
        SocialNetworkConnection connection = new SocialNetworkConnection(this, _id);
        if (debug)
            Log("\nCall: " + _id + " = " + fname + "(" + ((args != null) ? args.ToString() : string.Empty) + ")");
        string path = gameObject.name;
        // Prepends each parent's name until the root is reached, giving a path such as
        // "Root/UI/Connector".
        for (var trans = transform.parent; trans; trans = trans.parent)
            path = trans.gameObject.name + "/" + path;
        ExternalCall("SNCall", path, fname, args, _id);
        StartCoroutine(connection.Complete());
        return connection;
    }

    public string SNGetResponse (long cid)
    {
        // A null result means no reply has arrived yet; removing the entry means each reply is
        // handed out only once.
        string response = (string)_responses[cid.ToString()];
        if (response != null)
            _responses.Remove(cid.ToString());
        return response;
    }
	
    public void SNResponse (string str)
    {
        if (debug)
            Log("\nResponse: " + str);
        if (str == "ignore")
            return;
        if (string.IsNullOrEmpty(str))
            Tablet.LogError("Empty JSON string");
        else
        {
            try {
                JsonObject jsonObject = (JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(str);
                // The number's text becomes the key, so it must match the id's ToString form that
                // SNGetResponse looks up.
                string id = ((JsonNumber)jsonObject["id"]).ToString();
                string value = (string)jsonObject["value"];
                _responses[id] = value;
            }
            catch (Exception e)
            {
                Tablet.LogError("Error while reading JSON string: " + e.Message);
            }
        }
    }
	
    void OnApplicationQuit ()
    {
        StopAllCoroutines();
    }
}
