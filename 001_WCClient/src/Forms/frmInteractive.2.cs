/*
 * Hosts a Chromium browser page inside the form and connects it to the desktop client. LoadModule
 * maps a module key to a page and a script bridge object, and ApplyOpen maps an application key to
 * an external browser launch. The two token request helpers fetch a cached access token, then send
 * a JSON payload to either platform host. A developer-tools menu command is attached in Load only
 * when enabled, and WndProc acts on that command. Failures in page loading and application opening
 * are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.JSObjects;
using WCClient.Code.Common;
using WCClient.Properties;

namespace WCClient.Forms
{
    public partial class frmInteractive : WinFormium
    {
        /// <summary>
        /// 加载模块
        /// </summary>
        /// <param name="module">加载的模块</param>
        public void LoadModule(string module)
        {
            try
            {
                // Clearing first means each call starts from an empty set, so the name
                // inter_turntable_obj is bound only to the object chosen below; an unknown key
                // leaves the set empty and does not navigate.
                Chromium.GlobalObject.Clear();
                //红包设置
                if (string.Compare(module, "addred") == 0)
                {
                    Chromium.GlobalObject.Add("inter_turntable_obj", new JsInterHomeObject(this));
                    // The language setting is concatenated directly after the address with no
                    // separator, so on hash routes it ends up inside the fragment.
                    LoadUrl("http://server.example/PC/redset.aspx" + Settings.Default.Language);
                }
                else if (string.Compare(module, "red") == 0)
                {
                    Chromium.GlobalObject.Add("inter_turntable_obj", new JsInterRedObject(this));
                    LoadUrl("http://server.example/PC/main.aspx#/red" + Settings.Default.Language);
                }
                else if (string.Compare(module, "form") == 0)
                {
                    Chromium.GlobalObject.Add("inter_turntable_obj", new JsInterFormObject(this));
                    LoadUrl("http://server.example/PC/main.aspx#/form" + Settings.Default.Language);
                }
                else if (string.Compare(module, "plan") == 0)
                {
                    Chromium.GlobalObject.Add("inter_turntable_obj", new JsInterPlanObject(this));
                    LoadUrl("http://server.example/PC/main.aspx#/plan" + Settings.Default.Language);
                }
                //微调研
                else if (string.Compare(module, "research") == 0)
                {
                    // The research, security, postclock, exchange, integral, intelmail and vote
                    // keys all register the same bridge type; only the address differs.
                    Chromium.GlobalObject.Add("inter_turntable_obj", new JsInterTurntableObject(this));
                    LoadUrl("http://server.example/PC/main.aspx#/questionset" + Settings.Default.Language);
                }
                else if (string.Compare(module, "security") == 0)
                {
                    Chromium.GlobalObject.Add("inter_turntable_obj", new JsInterTurntableObject(this));
                    LoadUrl("http://server.example/KQPC2/SecurityManager.aspx" + Settings.Default.Language);
                }
                else if (string.Compare(module, "postclock") == 0)
                {
                    Chromium.GlobalObject.Add("inter_turntable_obj", new JsInterTurntableObject(this));
                    LoadUrl("http://server.example/KQPC2/IntegralManager.aspx#/postclock" + Settings.Default.Language);
                }
                else if (string.Compare(module, "exchange") == 0)
                {
                    Chromium.GlobalObject.Add("inter_turntable_obj", new JsInterTurntableObject(this));
                    LoadUrl("http://server.example/KQPC2/IntegralManager.aspx#/exchangelist" + Settings.Default.Language);
                }
                else if (string.Compare(module, "integral") == 0)
                {
                    Chromium.GlobalObject.Add("inter_turntable_obj", new JsInterTurntableObject(this));
                    LoadUrl("http://server.example/KQPC2/IntegralManager.aspx#/list" + Settings.Default.Language);
                }
                else if (string.Compare(module, "intelmail") == 0)
                {
                    Chromium.GlobalObject.Add("inter_turntable_obj", new JsInterTurntableObject(this));
                    LoadUrl("http://server.example/KQPC2/MailManager.aspx" + Settings.Default.Language);
                }
                // 投票模块操作
                else if (string.Compare(module, "vote") == 0)
                {
                    Chromium.GlobalObject.Add("inter_turntable_obj", new JsInterTurntableObject(this));
                    LoadUrl("http://server.example/PC/main.aspx#/Vote" + Settings.Default.Language);
                }
            }
            catch (Exception ex)
            {
                // Because the exception is swallowed, the global objects may already be cleared
                // while the previous page stays loaded.
                LogHelper.Log("加载页面出错::" + ex.ToString());
            }
        }

        /// <summary>
        /// 打开接收到的网页
        /// </summary>
        /// <param name="data">字符串</param>
        public void ApplyOpen(string data)
        {
            try
            {
                // Keys not listed pass through unchanged and are used as the target address
                // themselves; "propaganda" becomes a relative path.
                if (string.Compare(data, "shoppingcart") == 0)
                {
                    data = "http://h5.example/xcx.html";
                }
                else if (string.Compare(data, "flying") == 0)
                {
                    data = "http://a.example/Portal/Intelligent/Platform/v1/FlyingPigIndex.aspx";
                }
                else if (string.Compare(data, "turntable") == 0)
                {
                    data = "http://a.example/Portal/Intelligent/Platform/v1/Lottery.aspx";
                }
                else if (string.Compare(data, "propaganda") == 0)
                {
                    data = "clientinterface/InterHomePageIndex.aspx";
                }

                // The account values are inserted without encoding here; the whole target is
                // encoded once on the next line.
                data = data + "?accountid=" + Config.AccountID + "&appname=" + Config.OperatorName + "&pc=1";

                // Encoding the complete target, including its own query string, lets it travel as
                // a single web parameter of the state page.
                string url1 = "http://passport.example/show/WinApplyState.aspx?web=" + HttpUtility.UrlEncode(data);

                // A null Version also compares unequal to "", so it takes this branch; here the
                // mapped target built above is discarded, because GetApplyStateUrl is not given
                // data.
                if (string.Compare(AppVersion.Version, "") != 0)
                {
                    url1 = AppVersion.GetApplyStateUrl();
                }

                // The first url1 is never empty, so this check only matters for the value returned
                // by GetApplyStateUrl.
                if (!string.IsNullOrEmpty(url1))
                {
                    CheckData.OpenBrowser(url1);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("加载应用页面出错:" + ex.ToString());
            }
        }

        private void OnBrowserLoadEnd(object a, Chromium.Event.CfxOnLoadEndEventArgs b)
        {
            try
            {
            }
            catch (Exception ex)
            {
                LogHelper.Log("OnBrowserLoadEnd出错:" + ex.ToString());
            }
        }

        /// <summary>
        /// 窗体加载
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private void frmInteractive_Load(object a, EventArgs b)
        {
            // When dev tools are disabled, the menu is not attached, and the form loads with no
            // further setup here.
            bool status = AppGlobal.DevToolsEnabled();

            if (!status)
            {
                return;
            }

            DevToolsMenu.Attach(this);
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first so every message keeps its normal processing; dev tools
            // open only when both the message id and the command id match.
            base.WndProc(ref m);
            if (m.Msg != DevToolsMenu.MenuMessage) return;
            if (m.WParam.ToInt32() != DevToolsMenu.CommandId) return;
            Chromium.ShowDevTools();
        }

        /// <summary>
        /// 与众云平台的操作
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string Inter_Token_HttpRequest(string api, string act, JObject obj, string file = "")
        {
            // A missing token returns an empty string without sending a request, so callers see
            // the same result as an empty response.
            TokenItem tokenItem = SettingCacheManager.GetIPlatformAccessToken(true);
            if (tokenItem == null)
            {
                return "";
            }
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // A null obj stores a null value under "data"; otherwise the object is serialized as
            // compact JSON and then URL-encoded.
            dic.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            // The host is joined directly to "API/", so it supplies its own trailing slash; the
            // current tick count makes each address unique.
            string url = "http://" + Config.IPlatformHost + "API/" + api + "?AIT_AccountID=" + Config.AccountID + "&AIT_OperatorID=" + Config.OperatorID + "&ticks=" + DateTime.Now.Ticks + "&access_token=" + tokenItem.token;
            string returnData = RequestCommon.HttpGet(url, act, dic, file);
            return returnData;
        }

        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // This uses the same pattern as the platform request, but with the MP token and host,
            // no operator id, and HttpGetData instead of HttpGet.
            TokenItem tokenItem = SettingCacheManager.GetMPAccessToken(true);
            if (tokenItem == null)
            {
                return "";
            }
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            string url = "http://" + Config.MPHost + "wxopen/API/v1/FunctionProxy.aspx?AIT_AccountID=" + Config.AccountID + "&ticks=" + DateTime.Now.Ticks + "&access_token=" + tokenItem.token;

            string returnData = RequestCommon.HttpGetData(url, act, dic, file);
            return returnData;
        }

        protected override void Dispose(bool disposing)
        {
            // Designer-created components are released only on an explicit dispose, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form opens maximized with a fixed minimum size, and it wires the Load handler, so
        /// frmInteractive_Load runs only after this method has been called.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmInteractive
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1344, 701);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MinimumSize = new System.Drawing.Size(1359, 738);
            this.Name = "frmInteractive";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmInteractive";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmInteractive_Load);
            this.ResumeLayout(false);
        }
    }
}
