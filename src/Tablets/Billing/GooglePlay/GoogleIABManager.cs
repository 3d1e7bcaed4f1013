/*
 * Wraps a Java-side Google Play billing bridge. Static methods forward requests to
 * AndroidJavaWrapper.GoogleBilling. A persistent MonoBehaviour receives results as JSON strings in
 * its On methods, deserializes them into the response classes and raises the matching static
 * events. Start keeps the object across scene loads, registers its name with the bridge, enables
 * logging and asks whether billing is supported. A static flag allows one purchase flow at a time.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

namespace Tablets.Billing.GooglePlay
{
	/// <summary>
	/// Json.NET fills these public fields by name from each order object in the responses.
	/// </summary>
	public class Order
	{
		public string check;
		public string signature;
	}
	
	public class InventoryResponse
	{
		public int statusCode;
		public System.Collections.Generic.List<Order> orders;
	}

	public class ConsumingArrayResponse
	{
		public int statusCode;
		public System.Collections.Generic.List<Order> orders;
	}

	public class ConsumingResponse
	{
		public int statusCode;
		public Order order;
	}

	public class PurchaseResponse
	{
		public int statusCode;
		public Order order;
	}

	class GoogleIABManager : MonoBehaviour
	{
		/// <summary>
		/// Set when a purchase is launched and cleared only on cancel or on a single consume
		/// result, so a finished but unconsumed purchase still blocks new ones.
		/// </summary>
		static bool _isPurchaseFlowRunning = false;
		
		bool _isBilligSupported;
		public bool isBilligSupported
		{
			get{ return _isBilligSupported; }
			set{ _isBilligSupported = value; }
		}
		
		public static event Action<bool> onBillingSupported;
		public static event Action<InventoryResponse> onInventoryReceived;
		public static event Action<PurchaseResponse> onPurchaseFinished;
		public static event Action<ConsumingResponse> onConsumingFinished;
		public static event Action<ConsumingArrayResponse> onConsumingFinishedArray;

		void Start()
		{
			DontDestroyOnLoad(gameObject);
			// Registers this object's current name with the bridge before the requests that follow
			// in Start.
			setGameObjectName(gameObject.name);
			AndroidJavaWrapper.GoogleBilling.enableLogging(true);
			AndroidJavaWrapper.GoogleBilling.checkBillingSupported();
		}

		public static void setGameObjectName(string gameObjectName)
		{
			AndroidJavaWrapper.GoogleBilling.setGameObjectName(gameObjectName);
		}

		public static void setBillingSupportedCallback(bool billingSupportedCallback)
		{
			AndroidJavaWrapper.GoogleBilling.setBillingSupportedCallback(billingSupportedCallback);
		}
		
		public static void setInventoryReceivedCallback(bool inventoryReceivedCallback)
		{	
			AndroidJavaWrapper.GoogleBilling.setInventoryReceivedCallback(inventoryReceivedCallback);
		}
		
		public static void setPurchaseFinishedCallback(bool purchaseFinishedCallback)
		{	
			AndroidJavaWrapper.GoogleBilling.setPurchaseFinishedCallback(purchaseFinishedCallback);
		}
		
		public static void setConsumingFinishedCallback(bool consumingFinishedCallback)
		{	
			AndroidJavaWrapper.GoogleBilling.setConsumingFinishedCallback(consumingFinishedCallback);
		}
		
		public static void setConsumingFinishedArrayCallback(bool consumingFinishedArrayCallback)
		{	
			AndroidJavaWrapper.GoogleBilling.setConsumingFinishedArrayCallback(consumingFinishedArrayCallback);
		}
		
		public static void enableLogging(bool isEnable)
		{
			AndroidJavaWrapper.GoogleBilling.enableLogging(isEnable);
		}

		public static void checkBillingSupported()
		{
			AndroidJavaWrapper.GoogleBilling.checkBillingSupported();
		}

		public static void queryInventory()
		{
			AndroidJavaWrapper.GoogleBilling.queryInventory();
		}

		// Test payloads: https://developer.android.com/google/play/billing/billing_testing.html#billing-test-static
		public static void launchPurchaseFlow(string sku, string developerPayload)
		{
			// Further calls while a flow is running are dropped silently, with no event raised.
			if (!_isPurchaseFlowRunning)
			{
				_isPurchaseFlowRunning = true;
				AndroidJavaWrapper.GoogleBilling.launchPurchaseFlow(sku, developerPayload);
			}
		}

		public static void consumePurchase(string token)
		{
			AndroidJavaWrapper.GoogleBilling.consumePurchase(token);
		}

		public static void consumePurchaseArray(string[] tokens)
		{
			// Tokens cross the bridge as one JSON array string, for example t1 and t2 become
			// ["t1","t2"].
			AndroidJavaWrapper.GoogleBilling.consumePurchaseArray(JsonConvert.SerializeObject(tokens));
		}

		void OnBillingSupported(string json)
		{
			// JSON is parsed only when someone subscribes; otherwise the result is discarded.
			if (onBillingSupported != null)
			{
				JObject jsonObject = JObject.Parse(json);
				onBillingSupported(jsonObject.Value<bool>("billingSupported"));
			}
		}
		
		void OnInventoryReceived(string json)
		{
			if (onInventoryReceived != null)
			{
				onInventoryReceived(_tryParseJson<InventoryResponse>(json));
			}
		}

		void OnPurchaseFinished(string json)
		{
			if (onPurchaseFinished != null)
			{
				onPurchaseFinished(_tryParseJson<PurchaseResponse>(json));
			}
		}

		void OnPurchaseCanceled()
		{
			_isPurchaseFlowRunning = false;
			Tablet.OnTransactionCancel();
		}

		void OnConsumingFinished(string json)
		{
			// Consumption ends the purchase cycle and lets launchPurchaseFlow start again.
			_isPurchaseFlowRunning = false;

            if (onConsumingFinished != null)
            {
                onConsumingFinished(_tryParseJson<ConsumingResponse>(json));
            }
		}

		void OnConsumingFinishedArray(string json)
		{
			if (onConsumingFinishedArray != null)
			{
				onConsumingFinishedArray(_tryParseJson<ConsumingArrayResponse>(json));
			}
		}

		/// <summary>
		/// Subscribers receive null when the text cannot be deserialized into T; the failure is
		/// only logged along with the raw JSON.
		/// </summary>
		T _tryParseJson<T>(string json) where T: class
		{
			try
			{
				return JsonConvert.DeserializeObject<T>(json);
			}
			catch (Exception e)
			{
				Debug.LogError (string.Format ("Can't parse json: {0}\n{1}", json, e));
				return null;
			}
		}
	}
}
