/*
 * Stores a JSON array in PlayerPrefs under a single key and converts between lists of key/value
 * pairs and JSON objects. Get reads and parses the stored array, and Save writes it back and
 * flushes. Serialize turns pairs into one array entry, and Deserialize turns an entry back into
 * pairs, keeping only four known keys.
 */
using UnityEngine;
using System.Collections.Generic;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Purchasing.Amazon.Common;

namespace Purchasing.Amazon.Common
{
    public static class AmazonIAPChecks
    {
        private static string client_id_token            = "client_id";
        private static string soc_network_id_token       = "soc_network_id";
        private static string userId_token               = "userId";
        private static string purchaseToken_token        = "purchaseToken";

        private static string AmazonIAPChecks_token    = "AmazonIAPChecks";

        //**********************************************************************
        // PlayerPrefs helper
        //**********************************************************************
        public static JsonArray Get()
        {
            JsonArray json = null;
            // A missing key yields "[]", so a fresh install parses to an empty array, while
            // malformed stored text is logged and null is returned.
            string field = PlayerPrefs.GetString( AmazonIAPChecks_token, "[]" );
            try 
            {
                json = JsonConvert.Import<JsonArray>(field);
            } 
            catch (System.Exception ex) 
            {
                Debug.LogError(ex.Message + "\n" + ex.StackTrace);
            }

            return json;
        }

        private static void Save( JsonArray json )
        {
            // A null array is skipped, so a failed Get followed by Save never overwrites the
            // stored text.
            if( json != null ) 
            {
                PlayerPrefs.SetString( AmazonIAPChecks_token, json.ToString() );
                PlayerPrefs.Save();
            }
        }

        //**********************************************************************
        // Json Helpers
        //**********************************************************************
        private static JsonObject Serialize(List<PostParamPair> data)
        {
            if( data != null ) {
                JsonObject jo = new JsonObject();
                try 
                {
                    // An exception from Add is logged, and the object filled so far is still
                    // returned.
                    foreach(var item in data) {
                        jo.Add(item.key, item.value);
                    }                
                } 
                catch (System.Exception ex) 
                {
                    Debug.LogError(ex.Message + "\n" + ex.StackTrace);
                }

                return jo;
            }

            return null;
        }

        public static List<PostParamPair> Deserialize(JsonObject json)
        {
            // Null input gives null, while an object with none of the keys gives an empty list.
            List<PostParamPair> data = null;
            
            if( json != null ) {
                data = new List<PostParamPair>();

                // Pairs come out in the fixed order client_id, soc_network_id, userId,
                // purchaseToken whatever the JSON order, other keys are dropped, and a non-string
                // value becomes a null value through the as cast.
                if(json.Contains(client_id_token)) 
                        data.Add(new PostParamPair(client_id_token, json[client_id_token] as string));
                if(json.Contains(soc_network_id_token)) 
                        data.Add(new PostParamPair(soc_network_id_token, json[soc_network_id_token] as string));
                if(json.Contains(userId_token)) 
                        data.Add(new PostParamPair(userId_token, json[userId_token] as string));
                if(json.Contains(purchaseToken_token)) 
                        data.Add(new PostParamPair(purchaseToken_token, json[purchaseToken_token] as string));
            }

            return data;
        }
    }
}
