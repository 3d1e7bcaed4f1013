/*
 * Contract for purchases, receipts, prices, login and native keyboard input, with every result
 * delivered through callbacks rather than return values. IWin8UnityBridge adds a direct user id
 * getter.
 */
using System;
using System.Collections.Generic;

namespace MicrosoftBridge
{
    public interface IMicrosoftUnityBridge
    {
        void Purchase(string productId, Action<string> successCallback, Action<Exception> failureCallback);
        void ConsumePurchase(string productId);
        /// <summary>
        /// Both string lists arrive together in a single callback call.
        /// </summary>
        void GetActivePurchasesReceipts(Action<List<string>, List<string>> callback);
        void GetProductsFormattedPrices(Action<Dictionary<string, string>> callback);
        void FacebookLogin(Action<string> onLogonCallback);
        void ShowNativeKeyboardUI(Action<string> onEditingFinished, Action onEditingCancelled);
    }

    public interface IWin8UnityBridge : IMicrosoftUnityBridge
    {
        string GetUserId();
    }
}
