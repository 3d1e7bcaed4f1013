/*
 * Parses JSON text into a Jayrock object and reads named fields from it for the response and item
 * classes. Every getter goes through one generic lookup that returns the type's default when the
 * object is null, the token is empty or the key is absent. A failed parse therefore flows on as
 * nulls and false rather than exceptions. Present values are cast directly to the requested type.
 */
using System;
using UnityEngine;
using Jayrock.Json;
using Jayrock.Json.Conversion;

namespace Purchasing.Amazon.Common
{
    public class JSON
    {
        public static JsonObject getJSONObject(string json) {
            try {
                // Parse errors are logged with their stack trace and reported as null, which every
                // getter accepts.
                return JsonConvert.Import<JsonObject>(json);
            }
            catch(System.Exception ex) {
                Debug.LogError(string.Format("Failed to parse JSON, error:{0}\n{1}", ex.Message, ex.StackTrace));
                return null ;
            }
        }
        
        private static T getObject<T>(JsonObject jo, string token) {
            if(jo != null && !string.IsNullOrEmpty(token) && jo.Contains(token)) {
                // The cast does not check the JSON shape, so a present value of another type, such
                // as a number under a string key, throws InvalidCastException.
                return (T)jo[token] ;
            }

            return default(T);
        }

        // requestID

        public static string getRequestID(JsonObject jo) {
            // Keys here use snake_case such as request_id, while AmazonIAPChecks uses userId and
            // purchaseToken for its stored entries.
            return getObject<string>(jo, "request_id");
        }

        // status 
        
        public static string getStatus(JsonObject jo) {
            return getObject<string>(jo, "status");
        }
        
        // userID
        
        public static string getUserID(JsonObject jo) {
            return getObject<string>(jo, "user_id");
        }
        
        // sandbox mode 
        
        public static bool getSandboxMode(JsonObject jo) {
            // A missing flag reads as false, so absence looks the same as an explicit false.
            return getObject<bool>(jo, "is_sandbox_mode");
        }
        
        // available skus 
        
        public static JsonArray getAvailableSKUs(JsonObject jo) {
            return getObject<JsonArray>(jo, "available_skus");
        }
        
        // unavailable skus
        
        public static JsonArray getUnavailableSKUs(JsonObject jo) {
            return getObject<JsonArray>(jo, "unavailable_skus");
        }
        
        // type
        
        public static string getType(JsonObject jo) {
            return getObject<string>(jo, "type");
        }
        
        // SKU
        
        public static string getSKU(JsonObject jo) {
            return getObject<string>(jo, "sku");
        }
        
        // purchase token
        
        public static string getPurchaseToken(JsonObject jo) {
            return getObject<string>(jo, "purchase_token");
        }
        
        // subscription period 
        public static JsonObject getSubscriptionPeriod(JsonObject jo) {
            return getObject<JsonObject>(jo, "subscription_period");
        }
        
        // start date 
        public static long getStartDate(JsonObject jo) {
            // Reads the number and converts it to a long with ToInt64, which makes this and
            // getEndDate the only getters that do more than the cast.
            return getObject<JsonNumber>(jo, "start_date").ToInt64();
        }
        
        // end date 
        public static long getEndDate(JsonObject jo) {
            return getObject<JsonNumber>(jo, "end_date").ToInt64();
        }
        
        // price 
        
        public static string getPrice(JsonObject jo) {
            return getObject<string>(jo, "price");
        }
        
        // title 
        
        public static string getTitle(JsonObject jo) {
            return getObject<string>(jo, "title");
        }
        
        // description 
        
        public static string getDescription(JsonObject jo) {
            return getObject<string>(jo, "description");
        }
        
        // small icon url 
        
        public static string getSmallIconUrl(JsonObject jo) {
            return getObject<string>(jo, "small_icon_url");
        }
        
        // get receipt 
        
        public static JsonObject getReceipt(JsonObject jo)  {
            return getObject<JsonObject>(jo, "receipt");
        }
        
        // get receipts 
        
        public static JsonArray getReceipts(JsonObject jo) {
            return getObject<JsonArray>(jo, "receipts");
        }
        
        // get revoked_skus
        
        public static JsonArray getRevokedSKUs(JsonObject jo) {
            return getObject<JsonArray>(jo, "revoked_skus");
        }
        
        // get offset 
        
        public static string getOffset(JsonObject jo) {
            // The offset stays as raw text here, and Offset.fromString can wrap it.
            return getObject<string>(jo, "offset");
        }
        
        // get is_more
        
        public static bool getIsMore(JsonObject jo) {
            // A missing is_more reads as false, the same as an explicit false.
            return getObject<bool>(jo, "is_more");
        }
    }
}
