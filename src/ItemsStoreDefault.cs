/*
 * Acts as the fallback store. It formats prices as "SN" amounts, or converts cents into a local
 * currency when the social-network API supplies a currency title, rate and offset. Its payment
 * prompts never take real payment. The five-argument form reports success after one second through
 * ItemsStoreApi.Coroutine. The six-argument form, which ItemsStoreApi calls, fails at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Loot;

using UnityEngine;

public class ItemsStoreDefault : IItemsStoreApi
{
	public string FormatPrice(int price)
	{
		return price + " SN";
	}

	public string FormatLocalPrice(int centPrice, uint itemId)
	{
		return FormatLocalPriceCommon(centPrice, itemId, false);
	}

	public static string FormatLocalPriceCommon(int centPrice, uint itemId, bool isMobile)
	{
		string response = centPrice + " SN";
		if (GameCore._sn_api != null)
		{
			if (!string.IsNullOrEmpty(GameCore._sn_api.UserCurrencyTitle) && GameCore._sn_api.USDExchangeInverseRate != 0 && GameCore._sn_api.UserCurrencyOffset != 0)
			{
				float localPrice = centPrice * GameCore._sn_api.USDExchangeInverseRate / 100;
				// Truncates to the offset's precision: with an offset of 100, 2.987 becomes 2.98,
				// and with 10 it becomes 2.9.
				localPrice = (float)Math.Floor(localPrice * GameCore._sn_api.UserCurrencyOffset) / GameCore._sn_api.UserCurrencyOffset;
				// Invariant culture keeps a dot as the decimal separator whatever the device
				// locale.
				response = string.Format("{0} {1}", localPrice.ToString(System.Globalization.CultureInfo.InvariantCulture), GameCore._sn_api.UserCurrencyTitle);
			}
		}

		return response;
	}

	public bool OpenPaymentPrompt(ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, openPaymentPromptDelegate callback)
	{
		ItemsStoreApi.Coroutine(PaymentPromptEnumerator(itemDesc, price, count, postParams, callback));
		return true;
	}

	IEnumerator PaymentPromptEnumerator(ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, openPaymentPromptDelegate callback)
	{
		yield return new WaitForSeconds(1);
		if (callback != null)
		{
			callback(true);
		}
	}

	public bool IsSupportedMobilePayments()
	{
		return false;
	}

	public string FormatMobilePrice(uint itemId)
	{
		return FormatMobilePriceCommon(itemId);
	}

	public static string FormatMobilePriceCommon(uint itemId)
	{
		// Passes -1 cents, so when no conversion applies this returns "-1 SN".
		return FormatLocalPriceCommon(-1, itemId, true);
	}

	public bool OpenPaymentPrompt(ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback)
	{
		if (callback != null)
		{
			callback(false);
		}

		return false;
	}
}
