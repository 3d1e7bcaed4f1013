// Stand-in for the game's Android Java bridge (namespace AndroidJavaWrapper: Facebook, GoogleBilling, Amazon, GameApp,
// GoogleAnalyticsSDK): there is no Android device here. Facebook sign-in answers not signed in (the plugin's
// "_SNFBCB_OnLoginCancel" message to GameCore's object, which holds the game's Tablet.Listener); Google billing
// answers, by message to the registered object as the plugin does, that billing is not supported, that nothing is
// owned and that a purchase was cancelled (unpaid); the Amazon store is never ready; analytics events are dropped.
using UnityEngine;

namespace AndroidJavaWrapper
{
    public static class Facebook
    {
        // The object the plugin sends its callbacks to: the startup scene's GameCore object.
        private const string CallbackObject = "GameCore";

        public static void Login()
        {
            GameObject receiver = GameObject.Find(CallbackObject);
            if (receiver != null)
                receiver.SendMessage("_SNFBCB_OnLoginCancel", SendMessageOptions.DontRequireReceiver);
        }

        public static void Logout()
        {
        }

        public static void Request(string uids, string title, string message, string data)
        {
        }
    }

    public static class GoogleBilling
    {
        private static string sGameObjectName;
        private static bool sBillingSupportedCallback;
        private static bool sInventoryReceivedCallback;

        public static void enableLogging(bool isEnable) { }

        public static void setGameObjectName(string gameObjectName) { sGameObjectName = gameObjectName; }

        public static void setBillingSupportedCallback(bool enable) { sBillingSupportedCallback = enable; }
        public static void setInventoryReceivedCallback(bool enable) { sInventoryReceivedCallback = enable; }
        public static void setPurchaseFinishedCallback(bool enable) { }
        public static void setConsumingFinishedCallback(bool enable) { }
        public static void setConsumingFinishedArrayCallback(bool enable) { }

        public static void checkBillingSupported()
        {
            if (sBillingSupportedCallback)
                Send("OnBillingSupported", "{\"billingSupported\":false}");
        }

        public static void queryInventory()
        {
            if (sInventoryReceivedCallback)
                Send("OnInventoryReceived", "{\"statusCode\":0,\"orders\":[]}");
        }

        public static void launchPurchaseFlow(string sku, string developerPayload)
        {
            Send("OnPurchaseCanceled", null);
        }

        // Nothing was ever bought, so there is nothing to consume.
        public static void consumePurchase(string token) { }
        public static void consumePurchaseArray(string tokensJson) { }

        private static void Send(string method, string json)
        {
            GameObject receiver = string.IsNullOrEmpty(sGameObjectName) ? null : GameObject.Find(sGameObjectName);
            if (receiver != null)
                receiver.SendMessage(method, json, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static class Amazon
    {
        public static bool isReady { get { return false; } }

        public static void registerObserver(GameObject observer) { }
        public static void initiateGetUserIdRequest() { }
        public static void initiatePurchaseUpdatesRequest() { }
    }

    public static class GameApp
    {
        public static void Quit()
        {
            Application.Quit();
        }
    }

    public static class GoogleAnalyticsSDK
    {
        public enum EventCategory
        {
            Shop
        }

        public enum EventAction
        {
            Price
        }

        public static void sendEvent(EventCategory category, EventAction action, string label, long value)
        {
        }
    }
}
