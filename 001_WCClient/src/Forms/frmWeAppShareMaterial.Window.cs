/*
 * Hosts a Chromium page for sharing mini program material. The constructor registers a JS bridge
 * object, which receives this form, and then loads a local page. When the main frame finishes
 * loading, a config object is built off the UI thread from the global Config values plus AppID,
 * Media_type and Replytype, and is pushed into the page through setExtConfig. Those three
 * properties must be set before loading ends, since they are read only at injection.
 * WeChatProgramClientHttpRequest sends requests to the MP host with an access token, and a system
 * menu item can open dev tools.
 */
using Chromium;
using Chromium.Event;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;

using WCClient.Code;
using WCClient.Code.Common;

namespace WCClient.Forms
{
    public partial class frmWeAppShareMaterial : WinFormium
    {
        public frmWeAppShareMaterial()
        {
            InitializeComponent();
            // Subscribed before LoadUrl so the load end of the first navigation is not missed.
            this.LoadHandler.OnLoadEnd += Chromium_OnLoadEnd;
            // Registered before the page loads so its scripts can reach the object when they run.
            this.Chromium.GlobalObject.Add("JsWeAppShareMaterialObject", new WCClient.Code.JSObjects.JsWeAppShareMaterialObject(this));
            this.LoadUrl("ui/WeAppShareMaterial/index.html");
        }

        /// <summary>
        /// AppID小程序ID
        /// </summary>
        public string AppID { get; set; }

        /// <summary>
        /// 素材类型
        /// </summary>
        public int Media_type { get; set; }

        /// <summary>
        /// 回复类型
        /// </summary>
        public int Replytype { get; set; }

        /// <summary>
        /// 素材数据
        /// </summary>
        public string MediaContent { get; set; }

        /// <summary>
        /// 页面加载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Chromium_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            //加载完毕注入js
            try
            {
                // Iframes also raise load end, so only the main frame gets the config and
                // setExtConfig runs once per page load.
                if (!e.Frame.IsMain) return;

                // Delegate BeginInvoke runs the injection on a thread-pool thread, so the load
                // handler returns at once.
                new Action(InjectExtConfig).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("Chromium_OnLoadEnd" + ex.ToString());
            }
        }

        /// <summary>
        /// 向页面注入配置
        /// </summary>
        private void InjectExtConfig()
        {
            try
            {
                JObject data = new JObject();
                data.Add("operatorId", Config.OperatorID);
                data.Add("operatorName", Config.OperatorName);
                data.Add("groupId", Config.GroupID);
                data.Add("sHost", Config.ServerURL);
                data.Add("uploadUrl", Config.UploadURL);
                data.Add("faceUrl", Config.FaceURL);
                data.Add("avatarUrl", Config.AvatarURL);
                data.Add("avatar", Config.Avatar);
                data.Add("accountId", Config.AccountID);
                data.Add("mHost", Config.MPHost);
                data.Add("appId", AppID);
                data.Add("mediaType", Media_type);
                data.Add("replytype", Replytype);

                // The form may have closed while the background work ran, and BeginInvoke needs a
                // live window handle.
                if (!this.IsHandleCreated || this.IsDisposed) return;

                // Marshals back to the UI thread, where ExecuteJavascript is called.
                this.BeginInvoke(new Action(() =>
                {
                    // The config is serialized on one line and passed as a literal argument, e.g.
                    // setExtConfig({"operatorId":...,"appId":...,"mediaType":1,...});
                    this.ExecuteJavascript("setExtConfig(" + JsonConvert.SerializeObject(data, Formatting.None) + ");");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("Chromium_OnLoadEnd" + ex.ToString());
            }
        }

        private void frmWeAppShareMaterial_Load(object sender, EventArgs e)
        {
            // The dev tools menu item is added only when dev tools are enabled.
            if (AppGlobal.DevToolsEnabled())
            {
                App.SystemMenu.SystemMenuHelper.AddMenuItems(this);
            }
        }

        /// <summary>
        /// 显示devtools
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Reacts to the system menu command; WParam is matched against the custom item id
            // added in Load.
            if (m.Msg == App.SystemMenu.SystemMenuHelper.WmSysCommand)
            {
                if ((int)m.WParam == App.SystemMenu.SystemMenuHelper.CustomItemId)
                {
                    this.Chromium.ShowDevTools();
                }
            }
        }

        /// <summary>
        /// 为微信公众平台客户端发起http请求
        /// </summary>
        /// <param name="act">action动作</param>
        /// <param name="obj">参数对象</param>
        /// <param name="file">是否需要提交文件</param>
        /// <returns></returns>
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            //公众平台账户token
            var token = SettingCacheManager.GetMPAccessToken(true);
            // With no token, no request is sent and the caller gets an empty string.
            if (token == null)
            {
                return "";
            }
            var args = new Dictionary<string, string>();
            // The JSON is URL-encoded into "data"; a null obj still adds the key, with a null
            // value.
            args.Add("data", obj != null ? HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)) : null);
            // The tick count makes each request URL distinct.
            string url = $"{Config.MPHost}/cgi-bin/productapi?key={Config.AccountID}&t={DateTime.Now.Ticks}&token={token.token}";
            return RequestCommon.HttpGetData(url, act, args, file);
        }

        /// <summary>
        /// 关闭时释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // Base disposal runs whether or not disposing is true.
            base.Dispose(disposing);
        }
    }
}
