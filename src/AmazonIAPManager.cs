/*
 * Receives JSON strings for SDK availability, user id, item data, purchase and purchase update
 * results, parses each into a response object and raises a matching static event. Apart from SDK
 * availability, a response passes only if its request id was first registered through
 * AddRequestID, and the id is removed on match, so each registration admits one response. The
 * component survives scene loads. When the app regains focus while the wrapper reports ready, it
 * asks for the user id and for purchase updates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Purchasing.Amazon.Common;

public class AmazonIAPManager : MonoBehaviour
{
    public static event Action<bool, AmazonIAPManager> onSdkAvailableEvent;
    public static event Action<UserIdResponse> onGetUserIdResponseEvent;
    public static event Action<ItemDataResponse> onItemDataResponseEvent;
    public static event Action<PurchaseResponse> onPurchaseResponseEvent;
    public static event Action<PurchaseUpdatesResponse> onPurchaseUpdatesResponseEvent;
    
    void Start() {
        DontDestroyOnLoad(gameObject);
        
        AndroidJavaWrapper.Amazon.registerObserver(gameObject);
    }
    
    void OnApplicationFocus(bool bFocused) 
    {
        // Calls on focus loss, and calls before the wrapper is ready, do nothing, so refreshes
        // happen only when the app regains focus.
        if( bFocused && AndroidJavaWrapper.Amazon.isReady ) 
        {
			AndroidJavaWrapper.Amazon.initiateGetUserIdRequest();
			AndroidJavaWrapper.Amazon.initiatePurchaseUpdatesRequest();
        }
    }
    
    // Checker helper //////
    private HashSet<string> _request_ids = new HashSet<string>();
    
    public void AddRequestID(string RequestID) {
        _request_ids.Add(RequestID);
    }
    
    /// <summary>
    /// Consumes the id: after AddRequestID("r1"), the first check for "r1" returns true, and a
    /// repeat returns false with an error log.
    /// </summary>
    bool isValidRequestID(string RequestID) {
        if(_request_ids.Contains(RequestID)) {
            _request_ids.Remove(RequestID);
            return true ;
        }
        Debug.LogError(String.Format("This request id \"{0}\" is not registered", RequestID));
        return false ;
    }
    
    /// <summary>
    /// Set only by a validated user id response, and null until then.
    /// </summary>
    private string _user_id;
    
    ///////////////////////////////////////////////////////
    // Public properties
    ///////////////////////////////////////////////////////
    public string getUserId { get { return _user_id; } }
    
    ///////////////////////////////////////////////////////
    // Response process
    ///////////////////////////////////////////////////////
    public void onSdkAvailable(string json)
    {
        // With no subscriber the JSON is not parsed and no request id is consumed, so a registered
        // id stays pending.
        if(onSdkAvailableEvent != null) {
            bool isSandboxMode = Purchasing.Amazon.Common.JSON.getSandboxMode(JSON.getJSONObject(json));
            
            onSdkAvailableEvent(isSandboxMode, this);
        }
    }
    
    public void onGetUserIdResponse(string json)
    {
        if(onGetUserIdResponseEvent != null) {
            var response = new UserIdResponse(json);
            if(isValidRequestID(response.requestId)) {
                _user_id = response.userId ;
                onGetUserIdResponseEvent(response);
            }
        }
    }
    
    public void onItemDataResponse(string json)
    {
        if(onItemDataResponseEvent != null) {
            var response = new ItemDataResponse(json);
            if(isValidRequestID(response.requestId)) {
                onItemDataResponseEvent(response);
            }
        }
    }
    
    public void onPurchaseResponse(string json)
    {
        if(onPurchaseResponseEvent != null) {
            var response = new PurchaseResponse(json);
            if(isValidRequestID(response.requestId)) {
                onPurchaseResponseEvent(response);
            }
        }
    }
    
    public void onPurchaseUpdatesResponse(string json)
    {
        if(onPurchaseUpdatesResponseEvent != null) {
            var response = new PurchaseUpdatesResponse(json);
            if(isValidRequestID(response.requestId)) {
                onPurchaseUpdatesResponseEvent(response);
            }
        }
    }
}
