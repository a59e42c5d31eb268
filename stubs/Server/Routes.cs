// Stand-in for the servers the client talks to: the routing table (path -> handler) and the handlers.
// Each route names the client file/method that calls it. Paths are matched lower-case, "*" matches one segment, "#" a number.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static partial class Routes
    {
        // routes a part keeps in its own file (Routes.<Part>.cs): static fields named *Routes join the table
        static Routes()
        {
            foreach (var f in typeof(Routes).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.Name.EndsWith("Routes")))
                foreach (var kv in (Dictionary<string, Func<Req, object>>)f.GetValue(null)) table[kv.Key] = kv.Value;
        }

        static readonly Dictionary<string, Func<Req, object>> table = new Dictionary<string, Func<Req, object>>
        {
            // sign-in stand-in (frmLogin / frmOAuth of the main part) and the visitor's side
            ["/login"] = SignIn,
            ["/oauth"] = SignIn,
            ["/visitor/send"] = VisitorSend,
            ["/visitor/messages"] = q => new JArray(Store.All("msgs", Program.AccountId(q)).Where(m => (string)m["visitorid"] == q.P("visitorid"))),
            // uploaded files; the client shows them as Config.UploadURL (default ServerURL/upload.ashx) + the path it was given
            ["/files/*"] = q => KeptFile(q.Seg[1]),
            ["/upload.ashx/files/*"] = q => KeptFile(q.Seg[2]),
            // Forms/frmMain.Gaps.cs ResourceInfo.Download (a message's media) and frmViewHistory (a voice file): a kept file by name
            ["/download.ashx"] = q => KeptFile(q.P("file")),
            // Forms/frmMain.8.cs FetchRemoteData (its act is a hidden string): the kept operators and their state
            ["/checkserverstate.ashx"] = q => new JObject { ["result"] = true, ["operators"] = new JArray(Store.All("operators", Program.AccountId(q))) },
            // licence check, frmMain.18.cs CheckAccountAuth: always refused
            ["/530b7a2871.aspx"] = q => "-1",
            // message polling, Code/SynchData.cs DoWork
            ["/api/typepost.ashx"] = Poll,
            // access tokens, Code/SettingCacheManager.cs Get*AccessToken (all kinds)
            ["/getnewtokens.ashx"] = Token,
            // settings get/update: Forms/frmSetting.cs GetSettings/GetLMSettings/GetChannelSettings/GetRobotSettings/UpdateSettings
            // (acts post, post_lm, post_qd, post_jqr read; post_del writes); its other acts go to the generic store
            ["/wxbb/account/wxbb-setting"] = q => q.P("act") == "post_del" ? SettingsPut(q) : (q.P("act") ?? "").StartsWith("post_") || q.P("act") == "post" ? SettingsGet(q) : ActStore(q),
            // Forms/frmSCRM.2.cs GetSettings
            ["/settings/*/*"] = SettingsGet,
            // work orders: Forms/frmAddWorkOrder.cs PostWorkOrder, UploadPictureFile
            ["/wcservice.ashx"] = q => q.P("ActionName") == "AddWorkOrder" ? Ok("success", false, Store.Put("workorders", Stamp(q, Fields(q)))) : null,
            ["/wcservicepic.ashx"] = q => Ok("success", false, new JObject { ["path"] = Upload(q) }),
            // knowledge questions: Forms/frmQuestion.cs upload image, save (POST new / PUT by QU_ID)
            ["/test/uploadimg"] = q => Ok("error", false, new JObject { ["normal"] = Upload(q) }),
            ["/test/savequestion"] = q => Ok("error", false, Store.Put("questions", Stamp(q, Fields(q)), "QU_ID")),
            // robot card picture: Forms/frmRobotCard.cs
            ["/media/uploadimgaction"] = q => new JObject { ["success"] = true, ["json"] = new JObject { ["path"] = Upload(q) } },
            // operator password: Forms/frmSettingEditOperator.cs
            ["/client/operator/changepassword"] = ChangePassword,
            // quick phrases: Code/JSObjects/JsWorkOrderSettingObject.cs (acts as that file names them: CallSaveKJYList loads,
            // CallDeteKJYList adds, CallUpdateKJYList updates, CallAddKJyList deletes the dictid in "Content")
            ["/content.ashx"] = QuickPhrases,
            // Forms/frmMain.13.cs: UndoMessageWorker.FetchAndReport (undo a message: sessionid, clientmsgid) and
            // EvaluationSaver.SyncEvaluationData (sessionid, visitorid, evaluateid, evaluate, remark); {success:false} = done;
            // by tag the session actions of Code/MainWindow.Gaps.cs NetworkService (AcceptTransferChat, RejectTransferChat, SetVisitorBlack)
            ["/webservice.asmx/wcprocess"] = WCProcess,
            // page-driven request functions (act + URL-encoded JSON field) of the windows: generic keep/read store
            ["/"] = Root,                           // Code/SynchCommonData.cs commands (see Root), else frmCRM.4 WeChatHttpRequest, frmRecentChat RecentChatHttpRequest, MPHost/WeChatHost "?mid=" calls
            ["/webchat"] = ActStore,                // frmSetting WeChatHttpRequest
            ["/wxbb"] = ActStore,                   // frmSetting WeChat_Token_HttpRequest (MPHost)
            ["/wxbb/xcx"] = ActStore,               // frmSetting (MPHost)
            ["/wbapi"] = ActStore,                  // frmSetting
            ["/wxbb/*"] = ActStore,                 // frmSetting wxbb/{api}, QYHost /wxbb/{cmd}
            ["/wxbb/weibo/skd/*"] = ActStore,       // frmSetting WeChatHost/SMSHost /wxbb/weibo/skd/{method}
            ["/wxbb/weibo/skd/api/rest/index"] = ActStore, // frmSetting WeiboHost
            ["/wxbb/weibo/skd/*/*"] = ActStore,     // JsWeChatMessageObject SMSHost /wxbb/weibo/skd/sys_net_web/SendMess.aspx
            ["/api.aspx"] = ActStore,               // FrmMassLabel WeChat_Token_HttpRequest (MPHost)
            ["/tapihandler"] = ActStore,            // frmMPPoster (MPHost)
            ["/account/*/request"] = ActStore,      // frmMPShareMaterial.Window (MPHost)
            ["/account/*/weixinforward"] = ActStore,// frmMarketing (MPHost)
            ["/api/v3/open/client"] = ActStore,     // frmCRM.4 WeChat_Token_HttpRequest (MPHost)
            ["/cgi-bin/token/*/*/*"] = ActStore,    // frmSCRM.Window WeChat_Token_HttpRequest (MPHost)
            ["/#/#"] = ActStore,                    // frmSCRM.Window WeChatHttpRequest ServerURL/{accountid}/{ticks}
            ["/mp/answer.ashx"] = ActStore,         // frmInteractive WeChat_Token_HttpRequest (MPHost + Config.MPPath)
            ["/iplatform/*"] = ActStore,            // frmInteractive Inter_Token_HttpRequest (IPlatformHost + Config.Path + api)
            // JsInterHomeObject LoadInterToken reads IsError, Code ("TokenExpired") and the account under Data
            ["/iplatform/c_token"] = q => Store.Find("tokens", "token", q.P("answer")) == null
                ? new JObject { ["IsError"] = true, ["Code"] = "TokenExpired" }
                : new JObject { ["IsError"] = false, ["Code"] = "", ["Data"] = new JObject { ["accountid"] = q.L("id"), ["createtime"] = DateTime.Now, ["lasttime"] = DateTime.Now } },
            ["/cgi-bin/webwx"] = ActStore,          // frmMPTemplate (MPHost)
            ["/uri"] = ActStore,                    // frmWeAppMaterial.2 (MPHost)
            ["/cgi-bin/productapi"] = ActStore,     // frmWeAppShareMaterial.Window (MPHost)
            ["/cm/zhandler.ashx"] = ActStore,       // frmQYShareMaterial (QYHost)
            ["/cgi-bin/forcetalk/*"] = ActStore,    // frmQYShareMaterial HttpItem (QYHost)
            ["/api/*"] = ActStore,                  // frmContacts.5 WeChatHost/api/{method}
        };

        public static object Dispatch(Req q)
        {
            Func<Req, object> h;
            if (table.TryGetValue(q.Path, out h)) return h(q);
            // the pattern with the fewest "*" that matches every segment
            var best = table.Select(kv => new { kv, ks = kv.Key.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries) })
                .Where(x => x.ks.Length == q.Seg.Length && x.ks.Select((s, i) => s == "*" || s == q.Seg[i] || (s == "#" && q.Seg[i].All(char.IsDigit))).All(b => b))
                .OrderBy(x => x.ks.Count(s => s == "*" || s == "#")).FirstOrDefault();
            return best?.kv.Value(q);
        }

        // ---------- sign-in ----------

        /// <summary>Checks the account/password (or aid/code for the OAuth start) against accounts.json and answers
        /// what the client reads after sign-in; the operator goes online.</summary>
        static object SignIn(Req q)
        {
            string user = q.P("account", "username", "loginname"), pwd = q.P("password", "pwd");
            long aid = q.L("aid");
            string code = q.P("code");
            var a = Program.Accounts.OfType<JObject>().FirstOrDefault(x =>
                (user != null && (string)x["account"] == user && (string)(Store.Obj("passwords")[user] ?? x["password"]) == pwd)
                || (aid != 0 && (long)x["accountid"] == aid && code != null && (string)x["code"] == code));
            if (a == null) return new JObject { ["result"] = false, ["message"] = "账户或密码不正确" };
            var r = (JObject)a.DeepClone();
            r.Remove("password");
            r.Remove("code");
            r["result"] = true;
            r["sid"] = Store.Next();
            r["token"] = Guid.NewGuid().ToString("N");
            r["loginticks"] = DateTime.Now.Ticks;
            var op = Operator(a);
            op["status"] = 1;
            op["sid"] = r["sid"];
            Store.Put("operators", op, "operatorid");
            return r;
        }

        static JObject Operator(JObject a)
        {
            return Store.Find("operators", "operatorid", (string)a["operatorid"]) ?? new JObject
            {
                ["accountid"] = a["accountid"], ["operatorid"] = a["operatorid"], ["operatorname"] = a["operatorname"],
                ["groupid"] = a["groupid"], ["roleid"] = a["roleid"], ["avatar"] = a["avatar"], ["status"] = 0,
            };
        }

        // ---------- visitor side, sessions, messages ----------

        /// <summary>POST /visitor/send visitorid=..&amp;text=..[&amp;name=..][&amp;accountid=..]: the visitor writes in. Opens a
        /// waiting session for a visitor without an open one, keeps the message; the client's poll then receives both.</summary>
        static object VisitorSend(Req q)
        {
            string vid = q.P("visitorid", "visitor"), text = q.P("text", "content");
            if (string.IsNullOrEmpty(vid) || text == null) return new JObject { ["result"] = false, ["message"] = "visitorid and text needed" };
            long acc = Program.AccountId(q);
            if (Store.All("blacklist", acc).Any(b => (string)b["visitorid"] == vid)) return new JObject { ["result"] = false, ["message"] = "blacklisted" };
            string name = q.P("name", "visitorname") ?? vid;
            var s = OpenSession(acc, vid) ?? Store.Put("sessions", new JObject
            {
                ["accountid"] = acc, ["sessionid"] = Store.Next(), ["visitorid"] = vid, ["visitorname"] = name, ["nickname"] = name,
                ["status"] = 0, ["accessway"] = q.L("accessway"), ["sessionstarttime"] = DateTime.Now, ["waitbegin"] = DateTime.Now,
                ["firstvisittime"] = DateTime.Now, ["lastvisittime"] = DateTime.Now, ["visittimes"] = 1, ["ip"] = "127.0.0.1",
            }, "sessionid");
            s["lastreceivemsgtime"] = s["lastmsgtime"] = DateTime.Now;
            s["lastmsg"] = text;
            Store.Put("sessions", s, "sessionid");
            var m = Store.Put("msgs", new JObject
            {
                ["accountid"] = acc, ["msgid"] = Guid.NewGuid().ToString("N"), ["content"] = text, ["MsgType"] = 0, ["contenttype"] = q.L("contenttype"),
                ["sessionid"] = s["sessionid"], ["sender"] = vid, ["sendername"] = name, ["nickname"] = name, ["visitorid"] = vid,
                ["receiver"] = s["currentoperatorid"] ?? "", ["receivername"] = s["currentoperator"] ?? "", ["createtime"] = DateTime.Now,
            }, "msgid");
            m["clientmsgid"] = m["msgid"];
            return new JObject { ["result"] = true, ["sessionid"] = s["sessionid"], ["msgid"] = m["msgid"] };
        }

        static JObject OpenSession(long acc, string vid)
        {
            return Store.All("sessions", acc).LastOrDefault(x => (string)x["visitorid"] == vid && (int)x["status"] != 2);
        }

        /// <summary>Code/SynchData.cs DoWork: everything changed since the ticks the client sends, gzip+base64 wrapped,
        /// {Result:false, Value:DummySynchData}.</summary>
        static object Poll(Req q)
        {
            long acc = Program.AccountId(q);
            Func<string, string, JArray> since = (coll, mark) =>
                new JArray(Store.All(coll, acc).Where(x => (long)x["ticks"] > q.L(mark)).OrderBy(x => (long)x["ticks"]));
            JArray sessions = since("sessions", "STicks"), msgs = since("msgs", "MTicks"), tracks = since("tracks", "TTicks"), ops = since("operators", "OTicks");
            Func<JArray, string, long> last = (a, mark) => a.Count > 0 ? (long)a.Last["ticks"] : q.L(mark);
            var value = new JObject
            {
                ["ticks"] = DateTime.Now.Ticks,
                ["sticks"] = last(sessions, "STicks"), ["sessions"] = sessions,
                ["mticks"] = last(msgs, "MTicks"), ["msgs"] = msgs,
                ["tticks"] = last(tracks, "TTicks"), ["tracks"] = tracks,
                ["oticks"] = last(ops, "OTicks"), ["operators"] = ops,
            };
            return Gzip(new JObject { ["Result"] = false, ["Value"] = value }.ToString(Formatting.None));
        }

        // ---------- tokens, settings, operators ----------

        /// <summary>SettingCacheManager: {states:false, access_token:{token, expires_in}}; the token is kept.</summary>
        static object Token(Req q)
        {
            var t = Store.Put("tokens", new JObject { ["accountid"] = Program.AccountId(q), ["token"] = Guid.NewGuid().ToString("N"), ["expires_in"] = 7200000, ["createtime"] = DateTime.Now }, "token");
            return new JObject { ["states"] = false, ["access_token"] = t };
        }

        static JObject SettingsOf(Req q)
        {
            var all = Store.Obj("settings");
            string key = Program.AccountId(q) + ":" + (q.L("groupid") == 0 ? 1 : q.L("groupid"));
            if (!(all[key] is JObject o)) all[key] = o = new JObject();
            return o;
        }

        /// <summary>Answers {plist:[{paramname, paramvalue}]} for the asked names (all kept ones when none asked), the same
        /// list also as data (frmSetting reads plist, JsInviteObject reads data).</summary>
        static object SettingsGet(Req q)
        {
            var kept = SettingsOf(q);
            var asked = Unwrap(q.P("data", "jsonstr")) as JArray;
            var names = asked != null && asked.Count > 0 ? asked.Select(a => (string)(a is JObject o ? o["paramname"] : a)) : kept.Properties().Select(p => p.Name);
            var plist = new JArray(names.Where(n => kept[n] != null).Select(n => new JObject { ["paramname"] = n, ["paramvalue"] = kept[n] }));
            return new JObject { ["code"] = 0, ["plist"] = plist, ["data"] = plist.DeepClone() };
        }

        /// <summary>Keeps [{paramname, paramvalue}] or [{name: value}] items.</summary>
        static object SettingsPut(Req q)
        {
            var kept = SettingsOf(q);
            var items = Unwrap(q.P("data", "jsonstr")) as JArray ?? new JArray();
            foreach (var it in items.OfType<JObject>())
                if (it["paramname"] != null) kept[(string)it["paramname"]] = it["paramvalue"];
                else foreach (var p in it.Properties()) kept[p.Name] = p.Value;
            Store.Save();
            return new JObject { ["code"] = 0, ["success"] = true, ["count"] = items.Count };
        }

        static object ChangePassword(Req q)
        {
            var a = Program.Accounts.OfType<JObject>().FirstOrDefault(x => (string)x["operatorid"] == q.P("operatorid") && (long)x["accountid"] == q.L("_companyId"));
            if (a == null || string.IsNullOrEmpty(q.P("newpwd"))) return new JObject { ["success"] = false, ["error"] = "no such operator" };
            Store.Obj("passwords")[(string)a["account"]] = q.P("newpwd");
            Store.Save();
            return new JObject { ["success"] = true };
        }

        /// <summary>Code/SynchCommonData.cs posts its commands to ServerURL + "/" with act = the command; other acts at "/"
        /// (frmCRM.4, frmRecentChat page functions) go to the generic store.</summary>
        static object Root(Req q)
        {
            long acc = Program.AccountId(q), ticks = q.L("ticks"), count = q.L("count", "pagesize");
            Func<string, string, JArray> since = (coll, tk) => new JArray(Store.All(coll, acc).Where(x => (long)x["ticks"] > q.L(tk))
                .OrderBy(x => (long)x["ticks"]).Take(count > 0 ? (int)count : int.MaxValue));
            switch (q.P("act"))
            {
                case "SynchSessions": return since("sessions", "ticks");
                case "SynchMsgs": return since("msgs", "ticks");
                case "SynchTracks": return since("tracks", "ticks");
                case "LoadRecentChatList":
                    return new JArray(Store.All("sessions", acc).Where(x => (long)x["status"] == q.L("status")).Select(x => new JObject
                    {
                        ["updatetime"] = x["ticks"] != null ? new DateTime((long)x["ticks"]) : DateTime.Now, ["visitorid"] = x["visitorid"],
                        ["accessway"] = x["accessway"], ["visitorname"] = x["visitorname"], ["nickname"] = x["nickname"],
                        ["lastmsgtime"] = x["lastmsgtime"], ["lastmsgcontent"] = x["lastmsg"], ["operatorid"] = x["currentoperatorid"] ?? 0,
                    }));
                case "DownLoadDictionaryData": return since("dictionary", "ticks");
                case "DownLoadCrmData": return new JObject { ["CustomList"] = since("customers", "ticks"), ["CustomTagList"] = new JArray(Store.All("customtags", acc)) };
                case "GetCrmItem":
                    var c = Store.All("customers", acc).FirstOrDefault(x => (string)x["customid"] == q.P("customid"));
                    return new JObject { ["custom"] = c, ["isbook"] = false };
                case "ChatEvaluate":
                    var s = Store.Find("sessions", "sessionid", q.P("sessionid"));
                    if (s == null) return new JObject { ["success"] = false };
                    s["evaluateid"] = q.L("evaluateid"); s["evaluateremark"] = q.P("evaluateremark"); s["evaluate"] = q.P("evaluate");
                    Store.Put("sessions", s, "sessionid");
                    return new JObject { ["success"] = true };
                case "CheckLMState": return new JObject { ["count"] = Store.All("leavemessages", acc).Count(), ["data"] = new JArray(Store.All("leavemessages", acc)) };
                case "ReportActionLog": return new JObject { ["success"] = true, ["data"] = Store.Put("actionlog", Stamp(q, Fields(q))) };
                case "SynchReply":
                    return new JObject { ["types"] = since("replytypes", "typeticks"), ["items"] = since("replies", "ticks") };
                case "SynchKnowledge":
                    return new JObject { ["types"] = since("knowledgetypes", "typeticks"), ["questions"] = since("knowledge", "ticks") };
                case "DirectChat":
                    var d = Store.Find("sessions", "sessionid", q.P("sessionid")) ?? OpenSession(acc, q.P("visitorid"))
                        ?? new JObject { ["accountid"] = acc, ["visitorid"] = q.P("visitorid"), ["visitorname"] = q.P("visitorid"), ["sessionstarttime"] = DateTime.Now };
                    var dop = Program.Accounts.OfType<JObject>().FirstOrDefault(a => (long)a["operatorid"] == q.L("OperatorID"));
                    d["status"] = 1; d["currentoperatorid"] = q.L("OperatorID"); d["currentoperator"] = dop?["operatorname"]; d["chatbegin"] = DateTime.Now;
                    Store.Put("sessions", d, "sessionid");
                    return new JObject { ["success"] = true, ["sessionid"] = d["sessionid"] };
                case "SynchVisitorRemarkName":
                    foreach (var v in Store.All("sessions", acc).Where(x => (string)x["openid"] == q.P("openid") || (string)x["visitorid"] == q.P("openid")))
                    {
                        v["visitorname"] = q.P("visitorname"); v["remarkname"] = q.P("remarkname"); v["customid"] = q.P("customid");
                        Store.Put("sessions", v, "sessionid");
                    }
                    return new JObject { ["success"] = true };
                case "SynchState":
                    var e = Program.Accounts.OfType<JObject>().FirstOrDefault(a => (long)a["operatorid"] == q.L("operatorid") && (long)a["accountid"] == acc);
                    return new JObject
                    {
                        ["success"] = e != null, ["employee"] = e == null ? null : new JObject { ["Realname"] = e["operatorname"], ["OperatorId"] = e["operatorid"] },
                        ["activities"] = new JArray(Store.All("activities", acc)),
                    };
                case "GetPanelData":
                case "GetRobotPanel":
                    return new JObject { ["operators"] = new JArray(Store.All("operators", acc)), ["sessions"] = new JArray(Store.All("sessions", acc).Where(x => (long)x["status"] != 2)) };
            }
            return ActStore(q);
        }

        /// <summary>/WebService.asmx/WCProcess: undo and evaluate (frmMain.EvaluationClosures), and by tag the session actions of
        /// Code/MainWindow.Gaps.cs NetworkService (AcceptTransferChat, RejectTransferChat: sessionids; SetVisitorBlack:
        /// visitorid, expirekind). Sessions use the client's EnumSessionStatus: 0 waiting, 1 chatting, 2 completed.</summary>
        static object WCProcess(Req q)
        {
            long acc = Program.AccountId(q), op = q.L("操作站点标识");
            string tag = q.Query["tag"];
            if (tag == "AcceptTransferChat" || tag == "RejectTransferChat")
            {
                var ids = (q.P("sessionids") ?? "").Split(',');
                var found = Store.All("sessions", acc).Where(x => ids.Contains((string)x["sessionid"])).ToList();
                foreach (var x in found)
                {
                    if (tag == "AcceptTransferChat")
                    {
                        var o = Program.Accounts.OfType<JObject>().FirstOrDefault(a => (long)a["operatorid"] == op);
                        x["status"] = 1; x["currentoperatorid"] = op; x["currentoperator"] = o?["operatorname"]; x["chatbegin"] = DateTime.Now;
                    }
                    x["lasttransferoperatorid"] = 0;
                    Store.Put("sessions", x, "sessionid");
                }
                return new JObject { ["success"] = found.Count == 0, ["count"] = found.Count };
            }
            if (tag == "SetVisitorBlack")
            {
                Store.Put("blacklist", Stamp(q, new JObject { ["visitorid"] = q.P("visitorid"), ["expirekind"] = q.L("expirekind"), ["operatorid"] = op }), "visitorid");
                foreach (var x in Store.All("sessions", acc).Where(x => (string)x["visitorid"] == q.P("visitorid")))
                {
                    x["block"] = 1;
                    Store.Put("sessions", x, "sessionid");
                }
                return new JObject { ["success"] = false };
            }
            var s = Store.Find("sessions", "sessionid", q.P("sessionid"));
            if (s == null) return new JObject { ["success"] = true, ["message"] = "no such session" };
            if (q.P("clientmsgid") != null)
            {
                var m = Store.All("msgs").FirstOrDefault(x => (string)x["sessionid"] == q.P("sessionid") && (string)x["clientmsgid"] == q.P("clientmsgid"));
                if (m == null) return new JObject { ["success"] = true, ["message"] = "no such message" };
                m["undo"] = 1;
                Store.Put("msgs", m, "msgid");
            }
            else
            {
                s["evaluateid"] = q.L("evaluateid");
                s["evaluate"] = System.Web.HttpUtility.UrlDecode(q.P("evaluate") ?? "");
                s["evaluateremark"] = System.Web.HttpUtility.UrlDecode(q.P("remark") ?? "");
                Store.Put("sessions", s, "sessionid");
            }
            return new JObject { ["success"] = false };
        }

        static object QuickPhrases(Req q)
        {
            var f = Fields(q);
            switch (q.P("act"))
            {
                case "CallSaveKJYList": return Ok("success", false, new JArray(Store.All("dictionary", Program.AccountId(q))));
                case "CallDeteKJYList":
                case "CallUpdateKJYList": return Ok("success", false, Store.Put("dictionary", Stamp(q, f), "dictid"));
                case "CallAddKJyList": return Store.Remove("dictionary", "dictid", q.P("Content")) ? Ok("success", false, null) : Ok("success", true, "not found");
            }
            return null;
        }

        // ---------- generic keep/read store for the page-driven request functions ----------

        static readonly Dictionary<string, Tuple<string, string>> Aliases = new Dictionary<string, Tuple<string, string>>
        {
            ["custom"] = Tuple.Create("customers", "customid"), ["customer"] = Tuple.Create("customers", "customid"), ["crm"] = Tuple.Create("customers", "customid"),
            ["custom_tag"] = Tuple.Create("customtags", "id"), ["tag"] = Tuple.Create("customtags", "id"),
            ["reply"] = Tuple.Create("replies", "id"), ["fast_reply"] = Tuple.Create("replies", "id"), ["reply_type"] = Tuple.Create("replytypes", "id"),
            ["knowledge"] = Tuple.Create("knowledge", "id"), ["knowledge_type"] = Tuple.Create("knowledgetypes", "id"),
            ["dictionary"] = Tuple.Create("dictionary", "dictid"), ["leave_message"] = Tuple.Create("leavemessages", "id"),
        };

        static readonly string[] ReadVerbs = { "get", "load", "list", "query", "search", "find", "select", "count", "show", "detail", "view", "fetch", "export", "check" };
        static readonly string[] WriteVerbs = { "save", "add", "insert", "create", "update", "edit", "set", "modify", "bind", "submit", "upload", "put", "new", "post", "posts", "change" };
        static readonly string[] DeleteVerbs = { "del", "delete", "remove", "cancel", "canl", "unbind", "clear" };

        /// <summary>The act names a verb and a collection ("addApp", "loadAppList", "deleteApp" -> app): writes keep the posted
        /// fields (plus uploaded files), reads answer the kept records (by id, or all, paged), deletes remove by id.</summary>
        static object ActStore(Req q)
        {
            string act = q.P("act", "action", "a") ?? (q.Seg.Length > 0 ? q.Seg.Last() : "");
            var words = System.Text.RegularExpressions.Regex.Split(System.Text.RegularExpressions.Regex.Replace(act, "([a-z0-9])([A-Z])", "$1 $2"), @"[^A-Za-z0-9]+")
                .Where(w => w.Length > 0).Select(w => w.ToLowerInvariant()).ToList();
            string verb = words.FirstOrDefault(w => ReadVerbs.Contains(w) || WriteVerbs.Contains(w) || DeleteVerbs.Contains(w));
            string noun = string.Join("_", words.Where(w => w != verb && w != "list" && w != "all"));
            string coll = "kept:" + (noun.Length > 0 ? noun : act.ToLowerInvariant());
            string key = "id";
            // nouns that name what Code/SynchCommonData.cs downloads share its collections
            if (Aliases.ContainsKey(noun)) { coll = Aliases[noun].Item1; key = Aliases[noun].Item2; }
            // a token-carrying call must bring a token handed out by /GetNewTokens.ashx
            string token = q.Query["token"] ?? q.Query["access_token"] ?? q.Query["accesstoken"] ?? q.Query["tp"] ?? q.Query["answer"];
            if (q.Path.StartsWith("/cgi-bin/token/")) token = q.Seg[4];
            if (token != null && Store.Find("tokens", "token", token) == null)
                return new JObject { ["code"] = 401, ["success"] = false, ["message"] = "invalid token" };
            var f = Fields(q);
            long acc = Program.AccountId(q);
            string id = (string)f.GetValue(key, StringComparison.OrdinalIgnoreCase);
            if (verb != null && DeleteVerbs.Contains(verb))
                return new JObject { ["code"] = 0, ["success"] = true, ["count"] = id != null && Store.Remove(coll, key, id) ? 1 : 0 };
            if (verb != null && ReadVerbs.Contains(verb))
            {
                var rows = Store.All(coll, acc).ToList();
                if (id != null) return new JObject { ["code"] = 0, ["success"] = true, ["data"] = rows.FirstOrDefault(r => (string)r.GetValue(key, StringComparison.OrdinalIgnoreCase) == id) };
                long page = Math.Max(1, (long?)f["page"] ?? (long?)f["pageindex"] ?? 1), size = (long?)f["pagesize"] ?? (long?)f["rows"] ?? (long?)f["limit"] ?? 0;
                var shown = size > 0 ? rows.Skip((int)((page - 1) * size)).Take((int)size) : rows;
                return new JObject { ["code"] = 0, ["success"] = true, ["count"] = rows.Count, ["data"] = new JArray(shown) };
            }
            foreach (var file in q.Files) f[file.Item1] = Store.SaveFile(q, file.Item2, file.Item3);
            return new JObject { ["code"] = 0, ["success"] = true, ["data"] = Store.Put(coll, Stamp(q, f), key) };
        }

        /// <summary>The posted fields, with a URL-encoded JSON field (data, DATA, Fields, jsonstr, datastr) opened up.</summary>
        static JObject Fields(Req q)
        {
            var o = new JObject();
            foreach (string k in q.Form.AllKeys)
                if (k != null && k != "act" && k != "操作站点标识" && k != "手机SID") o[k] = q.Form[k];
            if (q.Json != null) o.Merge(q.Json);
            foreach (var w in new[] { "data", "DATA", "Fields", "jsonstr", "datastr", "postData" })
            {
                if (!(o[w] is JValue v) || v.Type != JTokenType.String) continue;
                var t = Unwrap((string)v);
                if (t is JObject jo) { o.Remove(w); o.Merge(jo); }
                else if (t != null) o[w] = t;
            }
            return o;
        }

        static JToken Unwrap(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;
            if (s.StartsWith("%")) s = System.Web.HttpUtility.UrlDecode(s);
            try { return JToken.Parse(s); } catch { return null; }
        }

        static JObject Stamp(Req q, JObject f)
        {
            f["accountid"] = Program.AccountId(q);
            return f;
        }

        /// <summary>Keeps the first uploaded file; answers the path it is served at (/files/...).</summary>
        static string Upload(Req q)
        {
            var f = q.Files.FirstOrDefault();
            if (f == null) throw new Exception("no file posted");
            var rec = Store.Put("files", new JObject { ["accountid"] = Program.AccountId(q), ["name"] = f.Item2, ["path"] = Store.SaveFile(q, f.Item2, f.Item3), ["size"] = f.Item3.Length });
            return (string)rec["path"];
        }

        static byte[] KeptFile(string name)
        {
            string f = Path.Combine(Store.Dir, "files", Path.GetFileName(Uri.UnescapeDataString(name)));
            return File.Exists(f) ? File.ReadAllBytes(f) : null;
        }

        static JObject Ok(string flag, bool value, JToken data)
        {
            return new JObject { [flag] = value, ["data"] = data };
        }

        static string Gzip(string s)
        {
            using (var ms = new MemoryStream())
            {
                using (var gz = new GZipStream(ms, CompressionMode.Compress))
                {
                    var b = Encoding.UTF8.GetBytes(s);
                    gz.Write(b, 0, b.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
