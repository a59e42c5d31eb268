using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code
{
    /// <summary>
    /// Requests shared by the windows: the incremental sync of sessions, messages and tracks, the
    /// downloads of dictionary and customers, the action log. Each posts its command to the server
    /// (Config.ServerURL, act = the command) with the account, operator, time stamp and sign, and
    /// reads the JSON reply; an empty or failed reply gives null (or false).
    /// </summary>
    public static class SynchCommonData
    {
        private static string Request(string act, Dictionary<string, string> input)
        {
            input.Add("AccountID", Config.AccountID.ToString());
            input.Add("OperatorID", Config.OperatorID.ToString());
            input.Add("Timestamp", RequestCommon.getTimeStamp());
            input.Add("Sign", RequestCommon.getSign(input));
            return RequestCommon.HttpGetData(Config.ServerURL + "/", act, input);
        }

        private static T Read<T>(string act, Dictionary<string, string> input)
        {
            try
            {
                string json = Request(act, input);
                if (string.IsNullOrEmpty(json)) return default(T);
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                LogHelper.Log("SynchCommonData." + act + ":" + ex.ToString());
                return default(T);
            }
        }

        private static Dictionary<string, string> Page(long ticks, long logintime, int count)
        {
            Dictionary<string, string> input = new Dictionary<string, string>();
            input.Add("ticks", ticks.ToString());
            input.Add("logintime", logintime.ToString());
            input.Add("count", count.ToString());
            return input;
        }

        public static List<DummySessionItem> SynchSessions(long ticks, long logintime, int count)
        {
            return Read<List<DummySessionItem>>("SynchSessions", Page(ticks, logintime, count));
        }

        public static List<MessageItem> SynchMsgs(long ticks, long logintime, int count)
        {
            return Read<List<MessageItem>>("SynchMsgs", Page(ticks, logintime, count));
        }

        public static List<TrackItem> SynchTracks(long ticks, long logintime, int count)
        {
            return Read<List<TrackItem>>("SynchTracks", Page(ticks, logintime, count));
        }

        public static List<RecentItem> LoadRecentChatList(EnumSessionStatus status)
        {
            Dictionary<string, string> input = new Dictionary<string, string>();
            input.Add("status", ((int)status).ToString());
            return Read<List<RecentItem>>("LoadRecentChatList", input);
        }

        /// <summary>Downloads the dictionary entries changed since the newest one held locally.</summary>
        public static List<DictionaryItem> DownLoadDictionaryData(int pagesize)
        {
            Dictionary<string, string> input = new Dictionary<string, string>();
            input.Add("ticks", new Data.DictionaryData().GetMaxTicks().ToString());
            input.Add("pagesize", pagesize.ToString());
            return Read<List<DictionaryItem>>("DownLoadDictionaryData", input);
        }

        /// <summary>Downloads the customers changed since the newest one held locally.</summary>
        public static CRMContent DownLoadCrmData(int pagesize)
        {
            Dictionary<string, string> input = new Dictionary<string, string>();
            input.Add("ticks", new Data.CRMData().GetMaxTicks().ToString());
            input.Add("pagesize", pagesize.ToString());
            return Read<CRMContent>("DownLoadCrmData", input);
        }

        /// <summary>The customer record of one visitor; isbook tells that it is kept on the server only.</summary>
        public static CustomItem GetCrmItem(string customid, out bool isbook)
        {
            isbook = false;
            Dictionary<string, string> input = new Dictionary<string, string>();
            input.Add("customid", customid);
            JObject jo = Read<JObject>("GetCrmItem", input);
            if (jo == null || jo["custom"] == null || jo["custom"].Type == JTokenType.Null) return null;
            isbook = jo["isbook"] != null && (bool)jo["isbook"];
            return jo["custom"].ToObject<CustomItem>();
        }

        public static bool ChatEvaluate(string visitorid, long sessionid, int evaluateid, string evaluateremark, string evaluate, bool invite)
        {
            Dictionary<string, string> input = new Dictionary<string, string>();
            input.Add("visitorid", visitorid);
            input.Add("sessionid", sessionid.ToString());
            input.Add("evaluateid", evaluateid.ToString());
            input.Add("evaluateremark", evaluateremark);
            input.Add("evaluate", evaluate);
            input.Add("invite", invite ? "1" : "0");
            JObject jo = Read<JObject>("ChatEvaluate", input);
            return jo != null && jo["success"] != null && (bool)jo["success"];
        }

        /// <summary>Whether leave messages wait unassigned, and the reply that lists them.</summary>
        public static Tuple<bool, string> CheckLMState()
        {
            string json = null;
            try
            {
                json = Request("CheckLMState", new Dictionary<string, string>());
            }
            catch (Exception ex)
            {
                LogHelper.Log("SynchCommonData.CheckLMState:" + ex.ToString());
            }
            return new Tuple<bool, string>(!string.IsNullOrEmpty(json), json);
        }

        public static void ReportActionLog(EnumActionModule module, EnumActionKind kind, EnumActionSub sub, string content, string remark)
        {
            Dictionary<string, string> input = new Dictionary<string, string>();
            input.Add("module", ((int)module).ToString());
            input.Add("kind", ((int)kind).ToString());
            input.Add("sub", ((int)sub).ToString());
            input.Add("content", content);
            input.Add("remark", remark);
            Read<JToken>("ReportActionLog", input);
        }

        /// <summary>Fetches the quick replies again into the local database.</summary>
        public static void SynchReply()
        {
            Dictionary<string, string> input = new Dictionary<string, string>();
            input.Add("typeticks", new Data.ReplyData().GetTypeMaxTicks().ToString());
            input.Add("ticks", new Data.ReplyData().GetMaxTicks().ToString());
            JObject jo = Read<JObject>("SynchReply", input);
            if (jo == null) return;
            new Data.ReplyData().UpdateLocalData(jo["types"] == null ? null : jo["types"].ToObject<List<ReplyTypeItem>>(),
                jo["items"] == null ? null : jo["items"].ToObject<List<ReplyItem>>());
        }

        /// <summary>Fetches the knowledge questions again into the local database.</summary>
        public static void SynchKnowledge()
        {
            Dictionary<string, string> input = new Dictionary<string, string>();
            input.Add("typeticks", new Data.KnowledgeData().GetTypeMaxTicks().ToString());
            input.Add("ticks", new Data.KnowledgeData().GetQuestionMaxTicks().ToString());
            JObject jo = Read<JObject>("SynchKnowledge", input);
            if (jo == null) return;
            new Data.KnowledgeData().UpdateLocalData(jo["types"] == null ? null : jo["types"].ToObject<List<KnowledgeTypeItem>>(),
                jo["questions"] == null ? null : jo["questions"].ToObject<List<KnowledgeQuestionItem>>());
        }

        /// <summary>Tells the server the name, remark and customer a visitor of a channel (accessway) now has.</summary>
        public static void SynchVisitorRemarkName(int accessway, string visitorname, string remarkname, string customname, string customid, string openid)
        {
            Dictionary<string, string> input = new Dictionary<string, string>();
            input.Add("accessway", accessway.ToString());
            input.Add("visitorname", visitorname);
            input.Add("remarkname", remarkname);
            input.Add("customname", customname);
            input.Add("customid", customid);
            input.Add("openid", openid);
            Read<JToken>("SynchVisitorRemarkName", input);
        }

        /// <summary>The operator's employee record and activity list.</summary>
        public static StateSynchItem SynchState(long operatorid)
        {
            Dictionary<string, string> input = new Dictionary<string, string>();
            input.Add("operatorid", operatorid.ToString());
            return Read<StateSynchItem>("SynchState", input);
        }

        /// <summary>Asks the server to open a chat of this operator with the visitor.</summary>
        public static bool DirectChat(string visitorid, long sessionid)
        {
            Dictionary<string, string> input = new Dictionary<string, string>();
            input.Add("visitorid", visitorid);
            input.Add("sessionid", sessionid.ToString());
            JObject jo = Read<JObject>("DirectChat", input);
            return jo != null && jo["success"] != null && (bool)jo["success"];
        }

        public static string GetPanelDataJson()
        {
            return Request("GetPanelData", new Dictionary<string, string>());
        }

        public static string GetRobotPanelJson()
        {
            return Request("GetRobotPanel", new Dictionary<string, string>());
        }

        /// <summary>公众平台 带AccessToken 请求</summary>
        public static string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            TokenItem tokenItem = SettingCacheManager.GetMPAccessToken(true);
            if (tokenItem == null)
            {
                return "";
            }
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            String url = "http://" + Config.MPHost + "wxbb?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks + "&access_token=" + tokenItem.token;
            return RequestCommon.HttpGetData(url, act, parameters, file);
        }

        /// <summary>小程序 公众平台 带AccessToken 请求</summary>
        public static string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            TokenItem tokenItem = SettingCacheManager.GetMPAccessToken(true);
            if (tokenItem == null)
            {
                return "";
            }
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            String url = "http://" + Config.MPHost + "wxbb/xcx?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks + "&access_token=" + tokenItem.token;
            return RequestCommon.HttpGetData(url, act, parameters, file);
        }
    }
}
