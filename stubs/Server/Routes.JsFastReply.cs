// Server stand-in paths of the settings centre's fast-reply module (Code/JSObjects/JsFastReplyObject*.cs): the quick
// replies kept here ("replies", "replytypes") are what Code/SynchCommonData.cs SynchReply brings into the local database.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static partial class Routes
    {
        static readonly Dictionary<string, Func<Req, object>> fastreplyRoutes = new Dictionary<string, Func<Req, object>>
        {
            // JsFastReplyObject.ReplyIdContext.FetchAndDispatch: POST /fastreply/get?r={accountid} account_id={reply id}: the
            // reply is deleted (kept with isdel=1 and new ticks, so SynchReply carries it); {state:false} = done
            ["/fastreply/get"] = DeleteReply,
            // JsFastReplyObject.Gaps ImportReply (moved from .3): POST /api/fastreply/getfastreply?serverkey={accountid}
            // kind, id1, seq1, id2, seq2: the replies are ready for the client's SynchReply; {success:false} = done
            ["/api/fastreply/getfastreply"] = q => new JObject { ["success"] = false },
            // the web console's side: POST /fastreply/put title=..&content=..[&typeid=..][&accountid=..]: a reply kept as the
            // console adds it
            ["/fastreply/put"] = q => string.IsNullOrEmpty(q.P("title")) || q.P("content") == null
                ? new JObject { ["result"] = false, ["message"] = "title and content needed" }
                : new JObject { ["result"] = true, ["data"] = Store.Put("replies", new JObject
                {
                    ["accountid"] = Program.AccountId(q), ["title"] = q.P("title"), ["content"] = q.P("content"), ["typeid"] = q.L("typeid"),
                    ["ownerid"] = 0, ["seq"] = q.L("seq"), ["contenttype"] = 0, ["isdel"] = 0,
                }) },
        };

        static object DeleteReply(Req q)
        {
            var r = Store.Find("replies", "id", q.P("account_id"));
            if (r == null || (int?)r["isdel"] == 1) return new JObject { ["state"] = true, ["message"] = "no such reply" };
            var d = (JObject)r.DeepClone();
            d["isdel"] = 1;
            return new JObject { ["state"] = false, ["data"] = Store.Put("replies", d) };
        }
    }
}
