using System;

namespace Purchasing.Amazon.Common
{
    /// <summary>
    /// Answer to a purchase updates request: one page of the user's purchases, from the given offset.
    /// </summary>
    public class PurchaseUpdatesResponse
    {
        public enum Status
        {
            UNDEFINED,
            SUCCESSFUL,
            FAILED
        }
        string _request_id;
        Status _status;
        string _user_id;
        Offset _offset;
        bool _is_more;

        public PurchaseUpdatesResponse(string json)
        {
            // An unparsable answer leaves every field at its default; an unknown status throws, as
            // in Item.
            var jo = JSON.getJSONObject(json);
            _request_id = JSON.getRequestID(jo);
            string status = JSON.getStatus(jo);
            _status = string.IsNullOrEmpty(status) ? Status.UNDEFINED : (Status)Enum.Parse(typeof(Status), status, true);
            _user_id = JSON.getUserID(jo);
            _offset = Offset.fromString(JSON.getOffset(jo));
            _is_more = JSON.getIsMore(jo);
        }

        public override string ToString() {
            return string.Format("request_id = {0}\nstatus = {1}\nuser_id = {2}\noffset = {3}\nis_more = {4}",
                _request_id, _status, _user_id, _offset, _is_more);
        }

        public string requestId { get { return _request_id; } }
        public Status status { get { return _status; } }
        public string userId { get { return _user_id; } }
    }
}
