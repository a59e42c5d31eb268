/*
 * Hosts an embedded Chromium window that switches between HTML modules, giving each page a script
 * bridge object under one fixed global name before it navigates. It also opens an application page
 * in the system browser, builds token-signed requests to two backend hosts, and provides a
 * developer-tools hotkey. LoadModule clears the page's global object, registers one bridge object,
 * then loads the matching page with the saved language as a query value. The request helpers get a
 * cached access token first and return an empty string when there is none. The hotkey registered
 * on load is caught in WndProc, which opens the Chromium developer tools.
 */
namespace WCClient.Forms
{
    using Chromium;
    using Chromium.Event;
    using Chromium.WebBrowser;
    using Net.HtmlUI;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Web;
    using System.Windows.Forms;
    using WCClient.Code;
    using WCClient.Code.Common;
    using WCClient.Code.JSObjects;
    using WCClient.Code.Models;
    using WCClient.Properties;

    public partial class frmInteractive : WinFormium
    {
        /// <summary>
        /// Picks the page by comparing the module name against fixed names with string.Compare,
        /// which is case-sensitive. The first match registers its bridge object and returns. For an
        /// unknown name the global object is left cleared and nothing is loaded. Exceptions are
        /// logged and not passed to the caller.
        /// </summary>
        public void LoadModule(string module)
        {
            try
            {
                ((JSObject) base.Chromium.GlobalObject).Clear();
                // Each flag is assigned from its own comparison just before it is tested, so these
                // initial false values are never read.
                bool flag = false;
                bool flag2 = false;
                bool flag3 = false;
                bool flag4 = false;
                bool flag5 = false;
                bool flag6 = false;
                bool flag7 = false;
                bool flag8 = false;
                bool flag9 = false;
                bool flag10 = false;
                bool flag11 = false;
                flag = string.Compare(module, "InterHome") == 0;
                if (flag)
                {
                    ((JSObject) base.Chromium.GlobalObject).Add("InterTurntable", new JsInterHomeObject(this));
                    // The saved language is sent as the "v" query value, so every page can read
                    // the current language from its own URL.
                    base.LoadUrl("file:///html/InterHome.html?v=" + Settings.Default.Language);
                    return;
                }
                flag2 = string.Compare(module, "InterRed") == 0;
                if (flag2)
                {
                    ((JSObject) base.Chromium.GlobalObject).Add("InterTurntable", new JsInterRedObject(this));
                    base.LoadUrl("file:///html/InterRed.html?v=" + Settings.Default.Language);
                    return;
                }
                flag3 = string.Compare(module, "InterForm") == 0;
                if (flag3)
                {
                    ((JSObject) base.Chromium.GlobalObject).Add("InterTurntable", new JsInterFormObject(this));
                    base.LoadUrl("file:///html/InterForm.html?v=" + Settings.Default.Language);
                    return;
                }
                flag4 = string.Compare(module, "InterPlan") == 0;
                if (flag4)
                {
                    ((JSObject) base.Chromium.GlobalObject).Add("InterTurntable", new JsInterPlanObject(this));
                    base.LoadUrl("file:///html/InterPlan.html?v=" + Settings.Default.Language);
                    return;
                }
                flag5 = string.Compare(module, "InterTurntable") == 0;
                if (flag5)
                {
                    ((JSObject) base.Chromium.GlobalObject).Add("InterTurntable", new JsInterTurntableObject(this));
                    base.LoadUrl("file:///html/InterTurntable.html?v=" + Settings.Default.Language);
                    return;
                }
                // The "(Token)" modules and the remaining ones all reuse JsInterTurntableObject
                // and differ only in the page they load.
                flag6 = string.Compare(module, "InterTurntable(Token)") == 0;
                if (flag6)
                {
                    ((JSObject) base.Chromium.GlobalObject).Add("InterTurntable", new JsInterTurntableObject(this));
                    base.LoadUrl("file:///html/InterTurntable(Token).html?v=" + Settings.Default.Language);
                    return;
                }
                flag7 = string.Compare(module, "InterValidate(Token)") == 0;
                if (flag7)
                {
                    ((JSObject) base.Chromium.GlobalObject).Add("InterTurntable", new JsInterTurntableObject(this));
                    base.LoadUrl("file:///html/InterValidate(Token).html?v=" + Settings.Default.Language);
                    return;
                }
                flag8 = string.Compare(module, "InterActComplete(Token)") == 0;
                if (flag8)
                {
                    ((JSObject) base.Chromium.GlobalObject).Add("InterTurntable", new JsInterTurntableObject(this));
                    base.LoadUrl("file:///html/InterActComplete(Token).html?v=" + Settings.Default.Language);
                    return;
                }
                flag9 = string.Compare(module, "InterApplyInfo(Token)") == 0;
                if (flag9)
                {
                    ((JSObject) base.Chromium.GlobalObject).Add("InterTurntable", new JsInterTurntableObject(this));
                    base.LoadUrl("file:///html/InterApplyInfo(Token).html?v=" + Settings.Default.Language);
                    return;
                }
                flag10 = string.Compare(module, "InterTurntable(yy)") == 0;
                if (flag10)
                {
                    ((JSObject) base.Chromium.GlobalObject).Add("InterTurntable", new JsInterTurntableObject(this));
                    // This module is the only one loaded over http from a remote host instead of a
                    // local file.
                    base.LoadUrl("https://home.example/Public/yy/html/InterTurntable.html?v=" + Settings.Default.Language);
                    return;
                }
                flag11 = string.Compare(module, "InterShare") == 0;
                if (flag11)
                {
                    ((JSObject) base.Chromium.GlobalObject).Add("InterTurntable", new JsInterTurntableObject(this));
                    base.LoadUrl("file:///Html/InterShare.html?v=" + Settings.Default.Language);
                    return;
                }
            }
            catch (Exception exception)
            {
                // The full exception text goes to the log, and the window keeps whatever state it
                // reached before the failure.
                LogHelper.Log("LoadModule:" + exception);
            }
        }

        /// <summary>
        /// Turns a numeric code into a module name, adds account details, and opens the result in
        /// the system browser. Codes "2" to "5" map to fixed names, and any other value is used as
        /// the module name unchanged. For example, "3" becomes "open", then
        /// "open&amp;accountid=…&amp;operatorname=…#/home".
        /// </summary>
        public void ApplyOpen(string data)
        {
            string str;
            try
            {
                bool flag = string.Compare(data, "2") == 0;
                if (flag)
                {
                    data = "applyform";
                }
                else
                {
                    flag = string.Compare(data, "3") == 0;
                    if (flag)
                    {
                        data = "open";
                    }
                    else
                    {
                        flag = string.Compare(data, "4") == 0;
                        if (flag)
                        {
                            data = "actprofile";
                        }
                        else
                        {
                            flag = string.Compare(data, "5") == 0;
                            if (flag)
                            {
                                data = "applyinfo";
                            }
                        }
                    }
                }
                // The whole string, including its "&" separators and the "#/home" fragment, is
                // URL-encoded on the next line, so it stays inside the single "module" query
                // parameter.
                data = data + "&accountid=" + Config.AccountID + "&operatorname=" + Config.OperatorName + "#/home";
                str = "http://member.example/Public/sp_applysw/?appname=sie&module=" + HttpUtility.UrlEncode(data);
                // The URL built above is used only when ClientInfo.Version is exactly "6300". Any
                // other version replaces it with ClientInfo.GetApplyUrl().
                flag = string.Compare(ClientInfo.Version, "6300") != 0;
                if (flag)
                {
                    str = ClientInfo.GetApplyUrl();
                }
                // If the URL is null or empty, no browser is opened.
                if (!string.IsNullOrEmpty(str))
                {
                    CheckData.OpenBrowser(str);
                }
            }
            catch (Exception exception)
            {
                LogHelper.Log("ApplyOpen:" + exception);
            }
        }

        private void chromium_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
            }
            catch (Exception exception)
            {
                LogHelper.Log("chromium_LoadEnd:" + exception);
            }
        }

        /// <summary>
        /// The hotkey is registered only when developer tools are enabled. WndProc then reacts to
        /// it.
        /// </summary>
        private void frmComplainNews_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                HotKeyHelper.Register(this);
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first. Only WM_HOTKEY messages carrying the developer-tools
            // hotkey id open the tools, so other hotkeys are ignored here.
            base.WndProc(ref m);
            if ((m.Msg == HotKeyHelper.WM_HOTKEY) && (((int) m.WParam) == HotKeyHelper.DevToolsHotKeyId))
            {
                base.Chromium.ShowDevTools();
            }
        }

        /// <summary>
        /// Fetches the platform access token (with true passed) and returns "" without making a
        /// request if none is available. A non-null obj is serialized as compact JSON and
        /// URL-encoded under the "data" key. A null obj leaves that value null. The URL carries
        /// account, operator, the current DateTime.Now.Ticks as timestamp, and the token, and act
        /// and file are passed on to RequestCommon.HttpGet.
        /// </summary>
        public string Inter_Token_HttpRequest(string api, string act, JObject obj, string file = "")
        {
            TokenItem item = SettingCacheManager.GetIPlatformAccessToken(true);
            if (item == null)
            {
                return "";
            }
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("data", (obj == null) ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            string url = $"http://{Config.IPlatformHost}/{api}?accountid={Config.AccountID}&operatorid={Config.OperatorID}&timestamp={DateTime.Now.Ticks}&token={item.token}";
            return RequestCommon.HttpGet(url, act, dictionary, file);
        }

        /// <summary>
        /// Works like Inter_Token_HttpRequest but uses the MP access token and the MP host. Its URL
        /// has no operator id, and it sends through RequestCommon.HttpGetData.
        /// </summary>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            TokenItem item = SettingCacheManager.GetMPAccessToken(true);
            if (item == null)
            {
                return "";
            }
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("data", (obj == null) ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            string url = $"http://{Config.MPHost}/Api/request.ashx?accountid={Config.AccountID}&timestamp={DateTime.Now.Ticks}&token={item.token}";
            return RequestCommon.HttpGetData(url, act, dictionary, file);
        }

        /// <summary>
        /// Disposes the designer components only on an explicit dispose, and always hands off to
        /// the base class so the browser host is released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the form layout: font-based autoscaling, a minimum size, and a centered start
        /// position. The form opens maximized, and its Load event is wired to frmComplainNews_Load,
        /// which registers the hotkey.
        /// </summary>
        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.AutoScaleDimensions = new SizeF(8f, 15f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x540, 0x2bd);
            base.Margin = new Padding(4, 4, 4, 4);
            base.MinimumSize = new Size(1359, 738);
            base.Name = "frmInteractive";
            base.StartPosition = FormStartPosition.CenterScreen;
            base.Text = "frmInteractive";
            base.WindowState = FormWindowState.Maximized;
            base.Load += new EventHandler(this.frmComplainNews_Load);
            base.ResumeLayout(false);
        }
    }
}
