/*
 * Holds one catalog entry read from a JSON object through the JSON getters, and exposes its sku,
 * type, price, title, description and small icon URL as read-only properties.
 */
using System;
using Jayrock.Json;

namespace Purchasing.Amazon.Common
{
    public class Item
    {
        public enum Type
        {
            UNDEFINED,
            CONSUMABLE,
            ENTITLED,
            SUBSCRIPTION            
        }
        
        string _sku;
        Type _type;
        string _price;
        string _title;
        string _description;
        string _small_icon_url;
        
        public Item(JsonObject jo) 
        {
			_sku = JSON.getSKU(jo) ;
			// The type text is matched to an enum name ignoring case, so "consumable" gives
			// CONSUMABLE. A missing or unknown type makes Enum.Parse throw, unlike the UNDEFINED
			// fallback used for status in ItemDataResponse.
			_type = (Type)Enum.Parse(typeof(Type), JSON.getType(jo), true) ;
			_price = JSON.getPrice(jo) ;
			_title = JSON.getTitle(jo) ;
			_description = JSON.getDescription(jo) ;
			_small_icon_url = JSON.getSmallIconUrl(jo) ;            
        }

        public override string ToString() {        
            return string.Format("sku = {0}\ntype = {1}\n" +
                "price = {2}\ntitle = {3}\n" +
                "description = {4}\nsmall_icon_url = {5}", 
                _sku, _type, _price, _title, _description, _small_icon_url);
        }
        
        public string sku { get { return _sku; } }
        public Type type { get { return _type; } }
        public string price { get { return _price; } }
        public string title { get { return _title; } }
        public string description { get { return _description; } }
        public string smallIconUrl { get { return _small_icon_url; } }
    }
}
