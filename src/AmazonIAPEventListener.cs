/*
 * Subscribes to every static response event of AmazonIAPManager and writes each response to the
 * Unity log, without acting on it.
 */
using UnityEngine;
using Purchasing.Amazon.Common;

public class AmazonIAPEventListener {

    /// <summary>
    /// Subscribing also matters to the manager: its handlers skip parsing and request-id checks
    /// while an event has no subscriber, so creating this listener turns that processing on.
    /// </summary>
    public AmazonIAPEventListener() {
        {
            AmazonIAPManager.onSdkAvailableEvent += onSdkAvailableEvent;
            AmazonIAPManager.onGetUserIdResponseEvent += onGetUserIdResponseEvent;
            AmazonIAPManager.onItemDataResponseEvent += onItemDataResponseEvent;
            AmazonIAPManager.onPurchaseResponseEvent += onPurchaseResponseEvent;
            AmazonIAPManager.onPurchaseUpdatesResponseEvent += onPurchaseUpdatesResponseEvent;
        }
    }

    /// <summary>
    /// The manager argument is ignored here, and only the sandbox flag is logged.
    /// </summary>
    private void onSdkAvailableEvent(bool isSandboxMode, AmazonIAPManager mrg) 
    {
        Debug.Log("onSdkAvailableEvent: isSandboxMode = " + isSandboxMode);
    }

    private void onGetUserIdResponseEvent(UserIdResponse response) 
    {
        Debug.Log("onGetUserIdResponseEvent: " + response);
    }

    private void onItemDataResponseEvent(ItemDataResponse response) 
    {
        Debug.Log("onItemDataResponseEvent: " + response);
    }

    private void onPurchaseResponseEvent(PurchaseResponse response) 
    {
        Debug.Log("onPurchaseResponseEvent: " + response);
    }

    private void onPurchaseUpdatesResponseEvent(PurchaseUpdatesResponse response) 
    {
        Debug.Log("onPurchaseUpdatesResponseEvent: " + response);
    }
}
