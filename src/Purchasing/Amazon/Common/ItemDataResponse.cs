/*
 * Parses one item-data JSON message into a request id, a status, a set of available items and a
 * set of unavailable SKU strings, and formats them for logging.
 */
using System.Collections.Generic;

namespace Purchasing.Amazon.Common
{
    public class ItemDataResponse
    {
        public enum Status
        {
            UNDEFINED,
            SUCCESSFUL,
            FAILED,
            SUCCESSFUL_WITH_UNAVAILABLE_SKUS
        }
        string _request_id;
        Status _status;
        /// <summary>
        /// Item does not override equality, so this set keeps every parsed item, even when two
        /// share a sku.
        /// </summary>
        HashSet<Item> _available_skus;
        HashSet<string> _unavailable_skus;

        public ItemDataResponse(string json)
        {
            var jo = JSON.getJSONObject(json);
            _request_id = JSON.getRequestID(jo);
            string status = JSON.getStatus(jo);
            // A null or empty status becomes UNDEFINED, while other text is parsed ignoring case
            // and throws if it names no enum member.
            _status = string.IsNullOrEmpty(status) ? Status.UNDEFINED : (Status)System.Enum.Parse(typeof(Status), status, true);
            _available_skus = new HashSet<Item>();
            var available = JSON.getAvailableSKUs(jo);
            // Missing arrays, or a JSON parse failure upstream, leave the sets empty rather than
            // null.
            if (available != null)
                for (int i = 0; i < available.Count; i++)
                    _available_skus.Add(new Item(available.GetObject(i)));
            _unavailable_skus = new HashSet<string>();
            var unavailable = JSON.getUnavailableSKUs(jo);
            if (unavailable != null)
                foreach (var sku in unavailable)
                    _unavailable_skus.Add(sku as string);
        }
        
        public override string ToString() {
            string line_sep = "\n========\n" ;
            string sku_list = string.Empty;
            foreach(var item in _available_skus) {
                // With two items the text is separator, item one, separator, item two, separator,
                // and with none it is a single separator.
                sku_list += line_sep + item;
            }
            sku_list += line_sep ;
            
            string unsku_list = string.Empty;
            foreach(var item in _unavailable_skus) {
                unsku_list += item + "; ";
            }
            return string.Format("request_id = {0}\nstatus = {1}\navailable_skus = {2}\nunavailable_skus = {3}",
                _request_id, _status, sku_list, unsku_list);            
        }

        public string requestId { get { return _request_id; } }
        public Status status { get { return _status; } }
        public HashSet<Item> availableSKUs { get { return _available_skus; } }
        public HashSet<string> unavailableSKUs { get { return _unavailable_skus; } }
    }
}
