/*
 * Hosts an HTML page in an embedded Chromium browser as a form, exposes a script object bound to
 * this form, and hands the page its startup data. When the main frame finishes loading,
 * InitPageData builds a JSON object from Config and the AppID, Media_type and Replytype properties
 * on a background thread. It then marshals back to the UI thread to call the page's init function.
 * WeChat_Token_HttpRequest forwards an action and JSON parameters to the account's Request
 * endpoint with an access token. A developer-tools hotkey is registered on Load and handled in
 * WndProc.
 */
using System;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using WCClient.Code;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Collections.Generic;

namespace WCClient.Forms
{
    public partial class frmMPShareMaterial : Net.HtmlUI.WinFormium
    {
        private System.ComponentModel.IContainer components = null;

        public string AppID { get; set; }
        public int Media_type { get; set; }
        public int Replytype { get; set; }//自动回复方式

        public string MediaContent { get; set; }

        public frmMPShareMaterial()
        {
            InitializeComponent();
            // The script object is registered before LoadUrl, so it is already in place when the
            // page starts.
            this.Chromium.GlobalObject.Add("JsMPShareMaterialObject", new WCClient.Code.JSObjects.JsMPShareMaterialObject(this));
            this.LoadUrl("ui/MPShareMaterial/index.html");

            this.DragHandler.OnDragEnter += (sender, args) =>
            {
                // Sets the handler's return value to true for every drag entering the browser,
                // whatever it carries.
                args.SetReturnValue(true);
            };

            this.LoadHandler.OnLoadEnd += (sender, args) =>
            {
                try
                {
                    // Load-end also fires for subframes, so this check makes init run once per
                    // main-frame load.
                    if (args.Frame.IsMain)
                    {
                        // Runs InitPageData on a thread-pool thread without waiting for it.
                        new Action(InitPageData).BeginInvoke(null, null);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("frmMPShareMaterial|加载后异常：" + ex.ToString());
                }
            };
        }

        private void frmMPShareMaterial_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                HotKeyHelper.RegisterDevToolsHotKey(this);
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // WParam carries the id of the hotkey that fired, so other registered hotkeys are
            // ignored here.
            if (m.Msg == HotKeyHelper.WM_HOTKEY && (int)m.WParam == HotKeyHelper.DevToolsHotKeyId)
            {
                this.Chromium.ShowDevTools();
            }
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="act">方法名</param>
        /// <param name="obj">请求参数</param>
        /// <param name="file">请求参数</param>
        /// <returns></returns>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // Tries the token with false first, then with true; if both give null, the caller gets
            // an empty string and no request is sent.
            var token = SettingCacheManager.GetMPAccessToken(false);
            if (token == null)
            {
                token = SettingCacheManager.GetMPAccessToken(true);
            }
            if (token == null)
            {
                return "";
            }
            Dictionary<string, string> postdata = new Dictionary<string, string>();
            // The compact JSON is URL-encoded under the key "obj"; a null obj sends a null value.
            postdata.Add("obj", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            // The current tick count makes each request URL differ from the one before.
            string requestUrl = Config.MPHost + "/Account/" + Config.AccountID + "/Request?time=" + DateTime.Now.Ticks + "&token=" + token.token;
            return RequestCommon.HttpGetData(requestUrl, act, postdata, file);
        }

        /// <summary>
        /// 向页面传递初始化数据
        /// </summary>
        private void InitPageData()
        {
            try
            {
                JObject data = new JObject();
                data.Add("OperatorID", Config.OperatorID);
                data.Add("OperatorName", Config.OperatorName);
                data.Add("GroupID", Config.GroupID);
                data.Add("ServerURL", Config.ServerURL);
                data.Add("UploadURL", Config.UploadURL);
                data.Add("FaceURL", Config.FaceURL);
                data.Add("AvatarURL", Config.AvatarURL);
                data.Add("Avatar", Config.Avatar);
                data.Add("AccountID", Config.AccountID);
                data.Add("MPHost", Config.MPHost);
                data.Add("AppID", AppID);
                data.Add("Media_type", Media_type);
                data.Add("Replytype", Replytype);

                // This runs off the UI thread, and BeginInvoke needs a live window handle.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        // The serialized JObject is spliced in as a literal object argument, e.g.
                        // init({"OperatorID":...,"Replytype":1}).
                        this.ExecuteJavascript("init(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmMPShareMaterial|加载后异常：" + ex.ToString());
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1006, 721);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "frmMPShareMaterial";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmMPShareMaterial";
            this.Load += new System.EventHandler(this.frmMPShareMaterial_Load);
            this.ResumeLayout(false);
        }
    }
}
