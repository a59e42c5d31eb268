using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static partial class Routes
    {
        static readonly Dictionary<string, Func<Req, object>> jsworkRoutes = new Dictionary<string, Func<Req, object>>
        {
            // JsWorkOrderDialogueObject.UpdateAndDetail ItemContext.LoadDetail: POST /api/sv3/order/{accountid} OrderID=..: the kept order
            // (posted by frmAddWorkOrder) as its source and the messages kept for it; Data null for an unknown order
            ["/api/sv3/order/#"] = WorkOrderDetail,
            // the visitor's side: POST /visitor/leavemessage visitorid=..&message=..[&visitorname=..][&tel=..]: a message left
            // while nobody answers; kept with the leave messages the client lists
            ["/visitor/leavemessage"] = q => string.IsNullOrEmpty(q.P("visitorid")) || string.IsNullOrEmpty(q.P("message"))
                ? new JObject { ["result"] = false, ["message"] = "visitorid and message needed" }
                : new JObject { ["result"] = true, ["data"] = Store.Put("leavemessages", Stamp(q, Fields(q))) },
            // JsLeaveMessageObject.Handlers LoadLeaveMessages: POST /getleavemessage/?accountid=.. pagesize, pageindex, begintime, endtime
            // (days), [operatorid]: the kept leave messages of those days, newest first, one page; {success:false} = done
            ["/getleavemessage"] = LeaveMessages,
            // JsLeaveMessageObject.MessageSync SyncLeaveMessage: POST /LeaveMessage/GetList.aspx?accountid=.. starttime, endtime: the same
            // messages; {result:false} = done
            ["/leavemessage/getlist.aspx"] = q => new JObject { ["result"] = false, ["list"] = new JArray(LeaveMessagesIn(q, q.P("starttime"), q.P("endtime"), false)) },
        };

        static object WorkOrderDetail(Req q)
        {
            string id = q.P("OrderID");
            var order = id == null ? null : Store.Find("workorders", "id", id);
            if (order == null) return new JObject { ["Data"] = null };
            var msgs = Store.All("workordermsgs").Where(m => (string)m["orderid"] == id);
            return new JObject { ["Data"] = new JObject { ["id"] = order["id"], ["Source"] = order, ["MsgList"] = new JArray(msgs) } };
        }

        static List<JObject> LeaveMessagesIn(Req q, string begin, string end, bool wholeDays)
        {
            DateTime b, e;
            bool hasB = DateTime.TryParse(begin, out b), hasE = DateTime.TryParse(end, out e);
            if (hasE && wholeDays) e = e.Date.AddDays(1);
            long op = q.L("operatorid");
            return Store.All("leavemessages", Program.AccountId(q))
                .Where(m => { var t = (DateTime?)m["createtime"] ?? DateTime.MinValue; return (!hasB || t >= b) && (!hasE || t < e); })
                .Where(m => op == 0 || (long?)m["operatorid"] == null || (long?)m["operatorid"] == 0 || (long?)m["operatorid"] == op)
                .OrderByDescending(m => (DateTime?)m["createtime"]).ToList();
        }

        static object LeaveMessages(Req q)
        {
            var rows = LeaveMessagesIn(q, q.P("begintime"), q.P("endtime"), true);
            long size = Math.Max(1, q.L("pagesize")), page = Math.Max(1, q.L("pageindex"));
            return new JObject { ["success"] = false, ["totalCount"] = rows.Count, ["list"] = new JArray(rows.Skip((int)((page - 1) * size)).Take((int)size)) };
        }
    }
}
