/*
 * Hosts a Chromium page in a WinFormium window and, once the main frame has loaded, passes account
 * and server settings to it by calling the page's SetHostOption with one JSON object. When
 * AppGlobal.DevToolsEnabled() is true, the form's load handler adds a developer-tools entry to the
 * system menu, and WndProc opens the tools when that entry is picked. Four public methods send an
 * act name and a JSON payload through RequestCommon to the configured hosts. Get and Post call any
 * URL directly.
 */
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMarketing : WinFormium
    {
        /// <summary>
        /// Fires once per frame that finishes loading. Only the main frame goes past the check, so
        /// iframes do not resend the options.
        /// </summary>
        private void OnBrowserLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            // Exceptions from reading config, serializing or running the script are logged and
            // swallowed. A failure leaves the page without host options but keeps the form
            // running.
            try
            {
                if (!e.Frame.IsMain)
                    return;

                // These keys become the property names the page script reads, so renaming one
                // means changing the script as well.
                JObject hostOption = new JObject();
                hostOption.Add("CompanyName", (JToken)AppInfo.AppTitle);
                hostOption.Add("AccountID", (JToken)Config.AccountID);
                hostOption.Add("UserID", (JToken)Config.OperatorID);
                hostOption.Add("UserName", (JToken)Config.OperatorName);
                hostOption.Add("GroupID", (JToken)Config.GroupID);
                hostOption.Add("Domain", (JToken)Config.ServerURL);
                hostOption.Add("WebSite", (JToken)Config.WebURL);
                hostOption.Add("StaticDomain", (JToken)Config.StaticHost);
                hostOption.Add("ServerDomain", (JToken)Config.ServerDomain);
                hostOption.Add("UploadDomain", (JToken)Config.UploadURL);
                hostOption.Add("StyleDomain", (JToken)Config.StyleURL);
                hostOption.Add("FaceDomain", (JToken)Config.FaceURL);
                hostOption.Add("UserMobile", (JToken)Config.AvatarURL);
                hostOption.Add("Avatar", (JToken)Config.Avatar);
                // JToken.FromObject nests UserSettings as a JSON object rather than a string.
                hostOption.Add("UserSettings", JToken.FromObject(Config.UserSetting));
                hostOption.Add("Permission", (JToken)PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                hostOption.Add("Host", (JToken)Config.MPHost);
                hostOption.Add("WeChatDomain", (JToken)Config.WeChatHost);
                hostOption.Add("WeiboDomain", (JToken)Config.WeiboHost);

                // The key concatenates to "Dictionary_4". The cached list is sent under Language
                // as a JSON array.
                List<DictionaryItem> dictionaryItems = SettingCacheManager.GetCacheList<DictionaryItem>("Dictionary_" + 4, "");
                hostOption.Add("Language", JToken.FromObject(dictionaryItems));

                // Formatting.None keeps the object on one line, so the script reads
                // SetHostOption({"CompanyName":...}).
                ExecuteJavascript("SetHostOption(" + hostOption.ToString(Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmMarketing load end error: " + ex.ToString());
            }
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            // The menu item is added only when dev tools are enabled. WndProc reacts only to that
            // item's command id.
            if (!AppGlobal.DevToolsEnabled())
                return;
            SystemMenuHelper.AppendDevToolsItem(this);
        }

        protected override void WndProc(ref Message m)
        {
            // base.WndProc runs first so every message keeps its normal handling. Only then is the
            // system command checked for the dev-tools id.
            base.WndProc(ref m);
            if (m.Msg != SystemMenuHelper.SysCommandMessage)
                return;
            if ((int)m.WParam != SystemMenuHelper.DevToolsCommandId)
                return;
            ((BrowserCore)Chromium).ShowDevTools(null);
        }

        /// <summary>
        /// Sends act plus a Data field to Default.ashx on the MP host over plain http. Data is
        /// compact JSON, URL-encoded, so {"a":1} becomes %7b%22a%22%3a1%7d. A null obj still adds
        /// Data, with a null value. The _ parameter is the current tick count, so each call gets a
        /// distinct URL.
        /// </summary>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("Data", ((object)obj == null ? (string)null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None))));
            string url = "http://" + Config.MPHost + "/WebApi/Default.ashx?AccountID=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            string result = RequestCommon.HttpGetData(url, act, parameters, file);
            return result;
        }

        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("Data", ((object)obj == null ? (string)null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None))));
            // No scheme is prepended here. ServerURL serves as the whole prefix, unlike the
            // MP-host variants.
            string url = Config.ServerURL + "/WebApi/Default.ashx?AccountID=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            string result = RequestCommon.HttpGetData(url, act, parameters, file);
            return result;
        }

        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            // If no token comes back, the method returns an empty string without sending anything,
            // which looks the same to callers as an empty reply.
            TokenItem tokenItem = SettingCacheManager.GetWAccessToken(true);
            if (tokenItem == null)
                return "";

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("Data", ((object)obj == null ? (string)null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None))));
            // method and the token go into the query unencoded. This call uses
            // RequestCommon.HttpGet rather than the HttpGetData used by the other wrappers.
            string url = "http://" + Config.WeChatHost + "/cgi-bin/message/custom/send?method=" + method + "&AccountID=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&access_token=" + tokenItem.token;
            string result = RequestCommon.HttpGet(url, act, parameters, file);
            return result;
        }

        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            // Asks for the token with false first and repeats with true only when that returns
            // null. If both return null, no request is made.
            TokenItem tokenItem = SettingCacheManager.GetMPAccessToken(false);
            if (tokenItem == null)
                tokenItem = SettingCacheManager.GetMPAccessToken(true);
            if (tokenItem == null)
                return "";

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("Data", ((object)obj == null ? (string)null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None))));
            string url = "http://" + Config.MPHost + "/WebApi/Default.ashx?AccountID=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&access_token=" + tokenItem.token;
            string result = RequestCommon.HttpGetData(url, act, parameters, file);
            return result;
        }

        public string Get(string url)
        {
            string result = "";
            // GetResponse throws WebException for non-success statuses, so errors reach the caller
            // as exceptions. The body is read whole with StreamReader's default encoding.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream stream = response.GetResponseStream();
            try
            {
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    result = streamReader.ReadToEnd();
                }
            }
            finally
            {
                stream.Close();
            }
            return result;
        }

        /// <summary>
        /// strParam must already be form-encoded. ContentLength is the UTF-8 byte count, not the
        /// string length, so "é" counts as 2.
        /// </summary>
        public string Post(string posturl, string strParam)
        {
            Encoding encoding = Encoding.GetEncoding("UTF-8");
            Stream requestStream = null;
            WebRequest request = WebRequest.Create(posturl);
            request.Method = "POST";
            byte[] data = encoding.GetBytes(strParam);
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            try
            {
                // The request stream is written and closed before GetResponse, which is the order
                // HttpWebRequest needs to send the body.
                using (requestStream = request.GetRequestStream())
                    requestStream.Write(data, 0, data.Length);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
                {
                    string result = reader.ReadToEnd();
                    return result;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose, not from the finalizer path.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires Load to OnFormLoad, which is how the dev-tools menu item gets added.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1008, 561);
            this.MinimumSize = new Size(1024, 600);
            this.Name = "frmMarketing";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "frmMarketing";
            this.Load += new EventHandler(this.OnFormLoad);
            this.ResumeLayout(false);
        }
    }
}
