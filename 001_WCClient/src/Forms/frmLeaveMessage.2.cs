/*
 * Hosts a message-board page in an embedded Chromium browser and connects it to the desktop app.
 * Popups are cancelled and their target URL is handed to an external browser. Requests under the
 * two media URL prefixes are served from local voice or video cache files when a matching file
 * exists. When a page finishes loading, the page receives account, operator, permission and lookup
 * data as JSON through initMessageBoard. When dev tools are enabled, a hotkey is registered on
 * load, and WndProc opens dev tools when the matching message arrives.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Net.HtmlUI;
using Chromium.Event;
using WCClient.Language;
using WCClient.Code;
using Net.HtmlUI.WebSocketServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using WCClient.Code.Models;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Chromium;
using Chromium.Remote;
using WCClient.Code.Tasks;
using Chromium.Remote.NotifyEvents;
using WCClient.Code.Common;
using WCClient.Code.HttpClient;
using WCClient.Code.vcard;
using WCClient.Code.MQ;

namespace WCClient.Forms
{
    public partial class frmLeaveMessage : WinFormium
    {
        #region 覆盖Windows基础功能

        /// <summary>
        /// The base handler runs first. Dev tools open only when the message is WM_SHOWME and its
        /// WParam equals WM_SHOWDEVTOOLS; every other message is left to the base class.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == Win32.WM_SHOWME)
            {
                if (m.WParam.ToInt32() == Win32.WM_SHOWDEVTOOLS)//就是我们发送的消息
                {
                    this.Chromium.ShowDevTools(null);
                }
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

        #endregion


        private void LifeSpanHandler_OnBeforePopup(object sender, Chromium.Event.CfxOnBeforePopupEventArgs args)
        {
            try 
            {
                // Returning true cancels the popup inside the embedded browser, so new windows
                // never open there.
                args.SetReturnValue(true);
                bool hasTarget = !string.IsNullOrEmpty(args.TargetUrl);
                // An empty or null target URL leaves the popup cancelled without opening anything.
                if (hasTarget)
                {
                    Common.CheckData.OpenBrowser(args.TargetUrl);
                }
            } catch (Exception e) {
                LogHelper.Log("event_OnBeforeResourceLoad" + e.ToString());
            }
        }
        
        private void RequestHandler_OnBeforeResourceLoad(object sender, Chromium.Event.CfxOnBeforeResourceLoadEventArgs args)
        {
            try 
            {
                //检测语音资源是否缓存本地
                if (args.Request.Url.StartsWith("http://media.service.example/wechat_voice/"))
                {
                    //判断是否已经如果没有则添加到webresources
                    if (!this.Chromium.WebResources.ContainsKey(args.Request.Url))
                    {
                        //获取本地语音路径
                        string voicePath = ResolveCachePath(WCClient.Code.Config.CacheVoiceDir, args.Request.Url.Replace("http://media.service.example/wechat_voice/", ""));

                        bool voiceExists = voicePath != null && System.IO.File.Exists(voicePath);
                        if (voiceExists)
                        {
                            // voicePath is already absolute, so Path.Combine yields it unchanged.
                            WebResource voiceResource = this.Chromium.GetLocalFile(System.IO.Path.Combine(WCClient.Code.Config.CacheVoiceDir, voicePath));
                            if (voiceResource != null)
                            {
                                this.Chromium.WebResources.Add(args.Request.Url, voiceResource);
                            }
                        }
                    }

                }
                //检测视频资源是否缓存本地
                else if (args.Request.Url.StartsWith("http://media.service.example/wechat_video/"))
                {
                    if (!this.Chromium.WebResources.ContainsKey(args.Request.Url))
                    {
                        string videoPath = ResolveCachePath(Config.CacheVideoDir, args.Request.Url.Replace("http://media.service.example/wechat_video/", ""));
                        bool videoExists = videoPath != null && System.IO.File.Exists(videoPath);
                        if (videoExists)
                        {
                            WebResource videoResource = this.Chromium.GetLocalFile(Path.Combine(Config.CacheVideoDir, videoPath));
                            if (videoResource != null)
                            {
                                this.Chromium.WebResources.Add(args.Request.Url, videoResource);
                            }
                        }
                    }
                }

            } catch (Exception e) {
                LogHelper.Log("event_OnBeforeResourceLoad" + e.ToString());
            } finally {
                // The request always resumes, even after an exception, so a failed cache lookup
                // never stalls page loading.
                args.Callback.Continue(true);
            }
        }
        /// <summary>
        /// Returns the full path only if it lies inside baseDir; otherwise it returns null. For
        /// example, with baseDir "C:\cache", the relative path "a.amr" gives "C:\cache\a.amr",
        /// while "..\x.amr" resolves to "C:\x.amr" and returns null. An empty baseDir falls back to
        /// the current directory.
        /// </summary>
        private static string ResolveCachePath(string baseDir, string relativePath)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            string fullPath = Path.GetFullPath(Path.Combine(root, relativePath));
            // The trailing separator keeps a sibling such as "C:\cache2\f" from passing the prefix
            // test for "C:\cache".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }
        // 初始化页面
        private void InitMessageBoard()
        {
            JObject json = new JObject();
            json.Add("version", AppInfo.AppTitle);
            json.Add("accountid", Config.AccountID);
            json.Add("operatorid", Config.OperatorID);
            json.Add("operator", Config.OperatorName);
            json.Add("groupid", Config.GroupID);
            json.Add("httphost", Config.ServerURL);
            json.Add("uploadurl", Config.UploadURL);
            json.Add("faceurl", Config.FaceURL);
            json.Add("avatarurl", Config.AvatarURL);
            json.Add("avatar", Config.Avatar);
            json.Add("mphost", Config.MPHost);
            json.Add("wxhost", Config.WeChatHost);
            // When the role is not cached, the page gets an empty permission string.
            var roleItem = WCClient.Code.OperatorCacheManager.GetCacheModel<RoleItem>("RoleID_"+Config.RoleID.ToString(), "");
            //访问权限
            json.Add("permission", roleItem == null ? "" : WCClient.Code.PermissionHelper.GetOperatorPermissionString(roleItem.permission));

            json.Add("customerfieldsname", Config.CustomerFieldsName);
            //客户摘要字段
            json.Add("customersummaryfields", Config.CustomerVisibleFields);

            var optionitems = WCClient.Code.SettingCacheManager.GetCacheList<WCClient.Code.Models.DictionaryItem>("DataSource_" + ((int)DictionaryType.CustomerSource).ToString(), "");
            json.Add("customersources", JToken.FromObject(optionitems));

            var operators = WCClient.Code.OperatorCacheManager.GetOperators();
            // A missing operator list is sent as JSON null rather than causing a failure.
            json.Add("operators", operators == null ? null : JToken.FromObject(operators));
            // The JSON is serialized twice: the first pass produces compact JSON text, and the
            // second wraps that text as a quoted JavaScript string literal. For example, {"a":1}
            // is passed as "{\"a\":1}", so the page receives a string that it must parse.
            ExecuteJavascript("initMessageBoard(" + JsonConvert.SerializeObject(JsonConvert.SerializeObject(json, Formatting.None)) + ")");
        }
        private void LoadHandler_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs args)
        {
            try 
            {
                //加载完成以后初始化js
                InitMessageBoard();
            } catch (Exception e) {
                LogHelper.Log("event_LoadEnd" + e.ToString());
            }
        }
        private void frmLeaveMessage_Load(object sender, System.EventArgs e)
        {
            // The hotkey is registered only when dev tools are enabled, and WndProc is what acts
            // on it.
            if (Code.AppGlobal.DevToolsEnabled())
            {
                Win32.RegisterDevToolsHotKey(this);
            }
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Text = "frmLeaveMessage";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 729);
            this.MinimumSize = new System.Drawing.Size(772, 648);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "frmLeaveMessage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmLeaveMessage_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
