// Server stand-in paths of the settings centre's knowledge module (Code/JSObjects/JsKnowledgeObject*.cs); its questions are
// saved through frmQuestion's /test/savequestion (Routes.cs), and the knowledge kept here ("knowledge", "knowledgetypes") is
// what Code/SynchCommonData.cs SynchKnowledge brings into the local database.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static partial class Routes
    {
        static readonly Dictionary<string, Func<Req, object>> jsknowledgeRoutes = new Dictionary<string, Func<Req, object>>
        {
            // JsKnowledgeObject.FetchState.RunRequest: POST /userclient/api/initknow?accountid=.. ids=..: the request is kept and
            // the knowledge is ready for the client's SynchKnowledge; {success:false} = done
            ["/userclient/api/initknow"] = q => string.IsNullOrEmpty(q.P("ids"))
                ? new JObject { ["success"] = true, ["message"] = "ids needed" }
                : new JObject { ["success"] = false, ["data"] = Store.Put("knowledgeinit", Stamp(q, Fields(q))) },
            // JsKnowledgeObject.DeleteRequest.FetchKnowledge: POST weixin/mobilephone/newweixin.aspx?action=extdownload&accid=..
            // json={ids '|'-separated}: the request is kept; {sucess:true} = done (the client then drops those study items)
            ["/weixin/mobilephone/newweixin.aspx"] = q => q.P("action") != "extdownload" || string.IsNullOrEmpty(q.P("json"))
                ? new JObject { ["sucess"] = false, ["error"] = "json needed" }
                : new JObject { ["sucess"] = true, ["data"] = Store.Put("knowledgedownloads", Stamp(q, Fields(q))) },
            // JsKnowledgeObject.ExcelExport createExcel (the export of JsKnowledgeObject.PageHandlers SaveFile): POST /interface/Knowledge.ashx?a={accountid} action=gettype:
            // the kept knowledge and its types; {ret:false} = done
            ["/interface/knowledge.ashx"] = q => q.P("action") != "gettype"
                ? new JObject { ["ret"] = true }
                : new JObject { ["ret"] = false, ["data"] = new JObject {
                    ["KnowledgeQuestionList"] = new JArray(Store.All("knowledge", Program.AccountId(q))),
                    ["KnowledgeTypeList"] = new JArray(Store.All("knowledgetypes", Program.AccountId(q))) } },
        };
    }
}
