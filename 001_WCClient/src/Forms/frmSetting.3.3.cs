/*
 * Hosts a settings page in an embedded Chromium browser, serves it one cached PNG from memory,
 * hands it the client's configuration when it loads, and sends setting changes to the server. When
 * a request's URL contains ProcessRequestEx.home, a custom resource handler is attached, and the
 * image bytes are loaded from the cache into the shared byteCount field. GetResponseHeaders and
 * ReadResponse then stream those bytes in chunks, with readOffsets tracking each handler's
 * progress. After the main frame loads, configuration and operator data are sent as JSON to the
 * page's setinitparams function. The public Get*Settings methods each send serialized parameters
 * to one server action and return the raw response text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Net.HtmlUI;
using ChromeUI.other;
using ChromeUI.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Crawler;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public class frmSetting : WinFormium
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int VK_F12 = 0x7B;

        /// <summary>
        /// Loads the chat settings page from Config.ProcessURL, and the caller's source is appended
        /// as given in the from parameter.
        /// </summary>
        void HomeURLFromParameter(string source)
        {
            Chrome.Load(Config.ProcessURL + "?page=SettingDevChat&from=" + source);
        }

        /// <summary>
        /// Same as HomeURLFromParameter, but with page=SettingDevChannel.
        /// </summary>
        void ChannelURLFromParameter(string source)
        {
            Chrome.Load(Config.ProcessURL + "?page=SettingDevChannel&from=" + source);
        }

        private void Form_Shown(object sender, EventArgs e)
        {
            // Only a value of 0 is raised to 1, and any other value is left as it is.
            if (TCPClass.SANWAR == 0)
            {
                TCPClass.SANWAR = 1;
            }         
        }

        void Chrome_ResourceHandlerCreated(object sender, CfxGetResourceHandlerEventArgs e)
        {
            try
            {
                // The match is a substring test, so any URL that contains ProcessRequestEx.home
                // anywhere gets the cached image.
                bool isOK = e.Request.Url.Contains(ProcessRequestEx.home);
                if (isOK)
                {
                    e.Handler = new CfxResourceHandler();
                    e.Handler.ProcessRequest += new CfxProcessRequestEventHandler(ResourceHandler_ProcessRequest);
                    // byteCount is a single field shared by all handlers, so each matched request
                    // reloads it, and every handler then reads whatever was loaded last.
                    byteCount = (byte[])CacheManager.GetValue(CacheKey.Cache_Image_OperatorID);
                    e.Handler.GetResponseHeaders += new CfxGetResponseHeadersEventHandler(ResourceHandler_GetResponseHeaders);
                    e.Handler.ReadResponse += new CfxReadResponseEventHandler(ResourceHandler_ReadResponse);
                }
                else
                {
                    // Requests that don't match get no custom handler.
                    e.Handler = null;
                }
            }
            catch (Exception ex)
            {
                FileLog.Log("ResourceHandlerShowURL:"+ex.ToString());
                // If anything throws, no handler is attached and the error is logged.
                e.Handler = null;
            }
        }

        byte[] byteCount;
        /// <summary>
        /// Maps each handler, keyed by the sender object, to how many bytes it has already written.
        /// A missing entry reads as offset 0 through TryGetValue's default.
        /// </summary>
        readonly Dictionary<object, int> readOffsets = new Dictionary<object, int>();
        void ResourceHandler_ProcessRequest(object sender, CfxProcessRequestEventArgs e)
        {
            // The data is already in memory, so the request is reported ready at once.
            e.Callback.Ok();
            e.ReturnValue = true;
        }

        void ResourceHandler_ReadResponse(object sender, CfxReadResponseEventArgs e)
        {
            byte[] bytes = null;
           
                bytes = byteCount;


            int readOffset;
            lock (readOffsets) { readOffsets.TryGetValue(sender, out readOffset); }
            // For example, with 10000 bytes and BytesToRead of 4096, three calls write 4096, 4096
            // and 1808 bytes. On the fourth call remaining is 0, so the entry is removed and
            // returning false ends the response.
            int remaining = bytes.Length - readOffset;
            if (remaining <= 0)
            {
                // Removing the entry once the data is finished keeps the dictionary from growing
                // with every request.
                lock (readOffsets) { readOffsets.Remove(sender); }
                e.BytesRead = 0;
                e.ReturnValue = false;
                return;
            }
            int count = Math.Min(remaining, e.BytesToRead);
            Marshal.Copy(bytes, readOffset, e.DataOut, count);
            // The offset is saved under the lock, so the next call for this handler continues
            // where this one stopped.
            lock (readOffsets) { readOffsets[sender] = readOffset + count; }
            e.BytesRead = count;
            e.ReturnValue = true;
        }
        void ResourceHandler_GetResponseHeaders(object sender, CfxGetResponseHeadersEventArgs e)
        {
            // The declared length equals the full cached array, which is exactly what ReadResponse
            // delivers.
            e.ResponseLength = byteCount.Length;
            e.Response.MimeType = "image/png";
            e.Response.Status = 200;
        }

        private void Chrome_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframe loads are skipped, so the parameters are sent once per main-page load.
                if (!e.Frame.IsMain)
                    return;

         
                JObject jo = new JObject();
             
                List<OperatorGroupItem> optgrup = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
              
                // A null cache result becomes a JSON null rather than an exception.
                jo.Add("operatorgroup", optgrup == null ? null : JToken.FromObject(optgrup));

                var simper = OperatorCacheManager.GetOperators();
                jo.Add("oper", simper == null ? null : JToken.FromObject(simper));

                var rolemodel = OperatorCacheManager.GetCacheModel<RoleItem>("roleid" + Config.RoleID, "");
                // When the role for Config.RoleID is not cached, both role fields are sent as
                // empty strings.
                jo.Add("RoleID", rolemodel == null ? "" : rolemodel.RoleID.ToString());
                jo.Add("RolePermission", rolemodel == null ? "" : rolemodel.Permission);

                jo.Add("WeChatHost", Config.WeChatHost);
                jo.Add("WeiboHost", Config.WeiboHost);
                jo.Add("QYHost", Config.QYHost);
                jo.Add("APPKFHost", Config.APPKFHost);
                jo.Add("WXKFHost", Config.WXKFHost);
                jo.Add("SMSHost", Config.SMSHost);
                jo.Add("ShieldTencent", Config.ShieldTencent);
                jo.Add("MPHost", Config.MPHost);
                jo.Add("ServerURL", Config.ServerURL);

                jo.Add("GroupID", Config.GroupID);
                jo.Add("AccountID", Config.AccountID);
                jo.Add("OperatorID", Config.OperatorID);
                jo.Add("OperatorName", Config.OperatorName);
                jo.Add("AccountPermission", Config.AccountPermission.ToString());
             
                jo.Add("UserSetting", JToken.FromObject(Config.UserSetting));
                jo.Add("WeChatMode", Config.WeChatMode);
              
                jo.Add("WebURL", Config.WebURL);
                jo.Add("StaticHost", Config.StaticHost);

                jo.Add("SIG", Config.SIG);
                jo.Add("Avatar", Config.Avatar);

                // The JSON object is passed as a literal argument to the page's setinitparams
                // function. Formatting.None keeps it on one line.
                EvaluateScript("setinitparams(" + JsonConvert.SerializeObject(jo, Formatting.None) + ")");
            }
            catch (Exception eex)
            {
                // On failure the page receives no parameters, and only the log records it.
                FileLog.Log("OnLoadEnd:" + eex.ToString());
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so normal message processing is unchanged. Only a
            // key-down of F12 opens the developer tools.
            base.WndProc(ref m);
            if (m.Msg != WM_KEYDOWN)
                return;

            bool isShowDebug = (int)m.WParam == VK_F12;
            if (isShowDebug)
            {
                Chrome.ShowDevTools();          
            }
        }


        /// <summary>
        /// Sends groupid and the JSON-serialized parms to Config.ServerURL under the action
        /// "setofprocess" and returns the response string. The ticks value makes each call's URL
        /// different.
        /// </summary>
        public string GetSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("groupid", groupid.ToString());
            dic.Add("settingparams", JsonConvert.SerializeObject(parms, Formatting.None));
            var s = Config.ServerURL + "/?r=" + Config.AccountID + "&ticks=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(s, "setofprocess", dic);
        }

        /// <summary>
        /// Same request shape as GetSettings, but with the action "update_prtset".
        /// </summary>
        public string GetLMSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("groupid", groupid.ToString());
            dic.Add("settingparams", JsonConvert.SerializeObject(parms, Formatting.None));
            var s = Config.ServerURL + "/?r=" + Config.AccountID + "&ticks=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(s, "update_prtset", dic);
        }

        /// <summary>
        /// Same request shape as GetSettings, but with the action "update_prtset1".
        /// </summary>
        public string GetAutoReplySettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("groupid", groupid.ToString());
            dic.Add("settingparams", JsonConvert.SerializeObject(parms, Formatting.None));
            var s = Config.ServerURL + "/?r=" + Config.AccountID + "&ticks=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(s, "update_prtset1", dic);
        }

        /// <summary>
        /// Same request shape as GetSettings, but with the action "update_channelset".
        /// </summary>
        public string GetChannelSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("groupid", groupid.ToString());
            dic.Add("settingparams", JsonConvert.SerializeObject(parms, Formatting.None));
            var s = Config.ServerURL + "/?r=" + Config.AccountID + "&ticks=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(s, "update_channelset", dic);
        }

        /// <summary>
        /// Same request shape as GetSettings, but with the action "update_actorset".
        /// </summary>
        public string GetRobotSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("groupid", groupid.ToString());
            dic.Add("settingparams", JsonConvert.SerializeObject(parms, Formatting.None));
            var s = Config.ServerURL + "/?r=" + Config.AccountID + "&ticks=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(s, "update_actorset", dic);
        }

        /// <summary>
        /// Unlike the other calls, this one sends only accessway, with no groupid or parameter
        /// list, to the action "keyword_replyset".
        /// </summary>
        public string GetKeywordReplySettings(int accessway = 0)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("accessway", accessway.ToString());
            var s = Config.ServerURL + "/?r=" + Config.AccountID + "&ticks=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(s, "keyword_replyset", dic);
        }

      
    }
}
