/*
 * Hosts a Chromium page and feeds it account settings, a developer-tools hotkey and HTTP helpers
 * for the page's server calls. When the main frame finishes loading, settings from Config and a
 * cached dictionary list go into one JSON object, which is passed to JsGlobal.RubyInit in the
 * page. The form's Load handler registers the hotkey, and WndProc opens the dev tools when that
 * hotkey arrives. The request helpers build API URLs from Config, the account ID, a tick value and
 * sometimes an access token, then hand off to RequestCommon. Get and Post are standalone
 * HttpWebRequest calls.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using WCClient.Code;
using Chromium.Event;
using WCClient.Code.Models;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Text;
using System.Xml;
using System.Net;
using System.Web;
using WCClient.Code.Common;
using System.Runtime.CompilerServices;

namespace WCClient.Forms
{
    public partial class frmMarketing : Net.HtmlUI.WinFormium
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Chromium_FrameLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                JObject globaobj = new JObject();
                // Only the main frame is initialised, so iframes finishing their own loads do not
                // call RubyInit again.
                if (e.Frame.IsMain)
                {
                    globaobj.Add("AppTitle", frmPopind.AppTitle);
                    globaobj.Add("AccountID", Config.AccountID);
                    globaobj.Add("OperatorID", Config.OperatorID);
                    globaobj.Add("OperatorName", Config.OperatorName);
                    globaobj.Add("GroupID", Config.GroupID);
                    globaobj.Add("ServerURL", Config.ServerURL);
                    globaobj.Add("WebURL", Config.WebURL);
                    globaobj.Add("StaticHost", Config.StaticHost);
                    globaobj.Add("ServerDomain", Config.ServerDomain);
                    globaobj.Add("UploadURL", Config.UploadURL);
                    globaobj.Add("StyleURL", Config.StyleURL);
                    globaobj.Add("FaceURL", Config.FaceURL);
                    globaobj.Add("AvatarURL", Config.AvatarURL);
                    globaobj.Add("Avatar", Config.Avatar);
                    // JToken.FromObject turns the settings object into nested JSON, so the page
                    // receives an object rather than a string.
                    globaobj.Add("UserSetting", JToken.FromObject(Config.UserSetting));
                    globaobj.Add("AccountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                    globaobj.Add("MPHost", Config.MPHost);
                    globaobj.Add("WeChatHost", Config.WeChatHost);
                    globaobj.Add("WeiboHost", Config.WeiboHost);
                    // The cache key is built by concatenation and comes out as "DictionaryCache4".
                    List<DictionaryItem> wxCacheList = SettingCacheManager.GetCacheList<DictionaryItem>("DictionaryCache" + 4, "");
                    globaobj.Add("DictionaryList", JToken.FromObject(wxCacheList));
                    // The JSON is written without indentation and placed directly into the call as
                    // a JavaScript object literal argument.
                    this.ExecuteJavascript("JsGlobal.RubyInit(" + globaobj.ToString(Newtonsoft.Json.Formatting.None) + ");");
                }
            }
            catch (System.Exception ex)
            {
                // The exception is logged and not rethrown, so a failure leaves the page loaded
                // but without RubyInit having run.
                LogHelper.Log("Chromium_FrameLoadEnd" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmMarketing_Load(object sender, EventArgs e)
        {
            // When this check is false, no hotkey is registered and the WndProc branch never
            // fires.
            if (AppGlobal.DevToolsEnabled()) WinApi.RegisterDevToolsHotKey(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so normal message processing is unchanged and the
            // hotkey check is only an extra step.
            base.WndProc(ref m);
            if (m.Msg == WinApi.WM_HOTKEY && m.WParam.ToInt32() == WinApi.HOTKEY_ID)
            {
                this.Chromium.ShowDevTools();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // A null obj stores a null "data" value. Otherwise the JSON is compacted to one line
            // and then URL-encoded.
            dic.Add("data", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Newtonsoft.Json.Formatting.None)));
            // DateTime.Now.Ticks is added as "_", which gives each request a distinct URL.
            string url = "https://" + Config.MPHost + "/api/token?aid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, dic, file);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("data", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Newtonsoft.Json.Formatting.None)));
            string url = Config.ServerURL + "/api/wechat?aid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, dic, file);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            TokenItem tokenItem = SettingCacheManager.GetWAccessToken(true);
            Dictionary<string, string> dic = null;
            string rtn = "";
            // Without a token, no request is sent and the empty string from above is returned.
            if (tokenItem != null)
            {
                dic = new Dictionary<string, string>();
                dic.Add("data", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Newtonsoft.Json.Formatting.None)));
                string url = "https://" + Config.WeChatHost + "/api/" + method + "?aid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&access_token=" + tokenItem.token;
                // This helper calls RequestCommon.HttpGet, while the other helpers call
                // HttpGetData.
                rtn = RequestCommon.HttpGet(url, act, dic, file);
            }
            return rtn;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            // The call with false is tried first. The call with true is made only when the first
            // returns null.
            TokenItem tokenItem = SettingCacheManager.GetMPAccessToken(false);
            if (tokenItem == null)
                tokenItem = SettingCacheManager.GetMPAccessToken(true);
            Dictionary<string, string> dic = null;
            if (tokenItem != null)
            {
                dic = new Dictionary<string, string>();
                dic.Add("data", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Newtonsoft.Json.Formatting.None)));
                string url = "https://" + Config.MPHost + "/api/client?aid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&access_token=" + tokenItem.token;
                return RequestCommon.HttpGetData(url, act, dic, file);
            }
            // An empty string means neither call produced a token.
            return "";
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Get(string url)
        {
            #region 请求服务器拿回调
            var result = "";
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
            // GetResponse throws a WebException for failed requests and error status codes, so
            // callers see an exception rather than an empty result.
            HttpWebResponse res = (HttpWebResponse)req.GetResponse();
            Stream s = res.GetResponseStream();
            try
            {
                using (StreamReader sr = new StreamReader(s))
                {
                    result = sr.ReadToEnd();
                }
            }
            finally
            {
                // The finally block closes the response stream even when reading throws.
                s.Close();
            }
            return result;
            #endregion

        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Post(string posturl, string strParam)
        {
            #region 请求服务器拿回调
            var result = "";
            var datadealstr = strParam;
            //需要POST的数据
            byte[] data = Encoding.UTF8.GetBytes(datadealstr);

            //POST
            WebRequest req = WebRequest.Create(posturl);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";//form 表单对应的格式
            req.ContentLength = data.Length;
            Stream reqstream = null;
            try
            {
                // The request body has to be written and its stream closed before GetResponse is
                // called.
                using (reqstream = req.GetRequestStream())
                    reqstream.Write(data, 0, data.Length);
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                using (StreamReader reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    result = reader.ReadToEnd();
                }

            }
            catch (Exception)
            {

                // A bare throw passes the original exception on with its stack trace unchanged.
                throw;
            }
            return result;
            #endregion
        }
    }
}
