/*
 * Routes store calls to a registered IItemsStoreApi, and falls back to a lazily built
 * ItemsStoreDefault when none is set. Either InitItemsStore overload stores this component in a
 * static field. That field lets the static Coroutine run enumerators for store code that has no
 * MonoBehaviour of its own. Calling Coroutine before any init only logs an error. Payment prompts
 * send analytics and checkout statistics before handing off to the store.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using AndroidJavaWrapper;

using Common.Logger;

using Loot;

public class ItemsStoreApi : MonoBehaviour
{
	public enum ItemsStoreId
	{
		ItemsStoreDefault,
		ItemsStoreSteam
	}

	private readonly static Logger _log = Logger.get(typeof(ItemsStoreApi));

	private IItemsStoreApi _current;
	private string _currentId;
	private IItemsStoreApi _default;

	private static ItemsStoreApi _instance = null;

	private IItemsStoreApi _Default
	{
		get
		{
			// Built on first use and reused afterwards.
			return _default ?? (_default = new ItemsStoreDefault());
		}
	}

	public void InitItemsStore(IItemsStoreApi current, string currentId)
	{
		_instance = this;
		_current = current;
		_currentId = currentId;
	}

	public void InitItemsStore(ItemsStoreId isId)
	{
		_instance = this;

		// Leaves no current store, so formatting calls go to the default and OpenPaymentPrompt
		// takes its failure path.
		_current = null;
		_currentId = null;
	}

	public static void Coroutine(IEnumerator enumerator)
	{
		if (_instance != null)
		{
			_instance.StartCoroutine(enumerator);
		}
		else
		{
			_log.Error("Corutine on null", new object[0]);
		}
	}

	public string FormatPrice(int price)
	{
		if (_current != null)
		{
			return _current.FormatPrice(price);
		}

		return _Default.FormatPrice(price);
	}

	public string FormatLocalPrice(int centPrice, uint itemId)
	{
		if (_current != null)
		{
			return _current.FormatLocalPrice(centPrice, itemId);
		}

		return _Default.FormatLocalPrice(centPrice, itemId);
	}

	public string FormatMobilePrice(uint itemId)
	{
		if (_current != null)
		{
			return _current.FormatMobilePrice(itemId);
		}

		return _Default.FormatMobilePrice(itemId);
	}

	public bool OpenPaymentPrompt(ItemDesc itemDesc, ulong price, int count, bool isMobile, openPaymentPromptDelegate callback)
	{
		_log.Debug("ItemsStoreApi.OpenPaymentPrompt: price={0} count={1} _currentId={2}", price, count, _currentId);

		if(!VideoChip.isAmazon)
		{
			GoogleAnalyticsSDK.sendEvent(GoogleAnalyticsSDK.EventCategory.Shop, GoogleAnalyticsSDK.EventAction.Price, itemDesc == null ? "no item" : itemDesc.baseItemId.ToString(), (long)price);
		}

		// Full-screen mode is switched off before either branch runs.
		Screen.fullScreen = false;
		if (_current != null)
		{
			List<PostParamPair> postParams = new List<PostParamPair>();
			// The id given at init reaches the store as the store_platform post parameter.
			postParams.Add(new PostParamPair("store_platform", _currentId));

			// Price is in cents, so 499 is reported as 4.99 USD.
			GameCore.getStatisticProvider().ReportInitiatedCheckout(0, itemDesc.statCategory, itemDesc.statName, count, "USD", (float)price / 100f);
			
			return _current.OpenPaymentPrompt(itemDesc, price, count, postParams, isMobile, callback);
		}

		String missError = "ItemsStoreApi.OpenPaymentPrompt API pointer is null";
		_log.Error(missError, new object[0]);

		// Without a current store no prompt opens and the callback is never invoked; the purchase
		// is reported as cancelled.
		GameCore.getStatisticProvider().ReportPurchaseCancelled(itemDesc.statCategory, itemDesc.statName, "USD", (float)price / 100f, missError);

		return false;
	}

	public bool IsSupportedMobilePayments()
	{
		IItemsStoreApi iitemsStoreApi = _current ?? _Default;
		if (iitemsStoreApi != null)
		{
			return iitemsStoreApi.IsSupportedMobilePayments();
		}

		return false;
	}
}
