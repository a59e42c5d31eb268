using Net.HtmlUI;
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;

namespace WCClient.Forms
{
    /// <summary>云任务 (opened by frmMain's top bar through FormHelper.OpenForm); its page is ui/CloudTask/index.html.</summary>
    public class frmCloudTask : WinFormium
    {
        public frmCloudTask()
        {
            this.Name = "frmCloudTask";
            this.Text = "frmCloudTask";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new System.Drawing.Size(1000, 700);
            this.Chromium.GlobalObject.Add("JsMPCloudTaskObject", new WCClient.Code.JSObjects.JsMPCloudTaskObject(this));
            this.LoadUrl("ui/CloudTask/index.html");
        }

        // JsMPCloudTaskObject's requests (no copy of this window holds them): the MP token request as Code/SynchCommonData
        // (and frmSetting.cs, the same lines) sends it, and frmSetting.cs's WeChatHttpRequest that goes with it.
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            return SynchCommonData.WeChat_Token_HttpRequest(act, obj, file);
        }

        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            string url = Config.ServerURL + "webchat?uid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, parameters, file);
        }
    }
}
