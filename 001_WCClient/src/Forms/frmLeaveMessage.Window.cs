/*
 * Hosts a leave-message web page in a Chromium window and feeds it settings from the desktop
 * client. The constructor exposes a script object to the page and wires load, resource, drag and
 * popup handlers. When a load ends, account, server and permission data are packed into one JSON
 * object and handed to the page's layoutFrame.GetScriptValue. Requests for file URLs under the
 * voice or video cache folders are served from local files once the path is confirmed to stay
 * inside that folder. Popups are cancelled and their URL opened with CheckData.OpenBrowser
 * instead.
 */
using Chromium.Event;
using Chromium.WebBrowser;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WCClient.Code;
using Net.HtmlUI;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    /// <summary>
    /// 留言窗口
    /// </summary>
    public partial class frmLeaveMessage : WinFormium
    {
        public frmLeaveMessage()
        {
            InitializeComponent();

            // The page reaches the form through this global name, and the object gets this form
            // instance so its calls can act on the window.
            this.Chromium.GlobalObject.Add("JsLeaveMessageObject", new WCClient.Code.JSObjects.JsLeaveMessageObject(this));

            this.LoadHandler.OnLoadEnd += SkinChatWindow_OnLoadEnd;

            this.RequestHandler.OnBeforeResourceLoad += HandlerOnBeforeResourceLoad;

            // In CEF, returning true from drag-enter cancels the drag, so nothing can be dropped
            // onto the page.
            this.DragHandler.OnDragEnter += (o, args) =>
             {
                 args.SetReturnValue(true);
             };
            this.Chromium.LifeSpanHandler.OnBeforePopup += LifeSpanHandler_OnBeforePopup;
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // base.WndProc runs first so normal caption handling still happens; a left
            // double-click on the caption opens dev tools only while they are enabled.
            if (AppGlobal.DevToolsEnabled() && m.Msg == SystemMsgDefine.WM_NCLBUTTONDBLCLK && (int)m.WParam == SystemMsgDefine.HTCAPTION)
            {
                Chromium.ShowDevTools();
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmLeaveMessage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 729);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.MinimumSize = new System.Drawing.Size(772, 648);
            this.Name = "frmLeaveMessage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmLeaveMessage";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmLeaveMessage_Load);
            this.ResumeLayout(false);

        }

        private void frmLeaveMessage_Load(object sender, EventArgs e)
        {
            // Dev tools hooks are registered only when enabled, which matches the check in
            // WndProc.
            if (AppGlobal.DevToolsEnabled())
            {
                SystemMsgDefine.RegisterDevTools(this);
            }
        }

        private void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // The return value is set before the URL is opened, so the popup stays cancelled
                // even if OpenBrowser throws.
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl))
                {
                    CheckData.OpenBrowser(e.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("LifeSpanHandler_OnBeforePopup: " + ex.ToString());
            }
        }

        private void HandlerOnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                string voicePrefix = "file://" + Config.CacheVoiceDir.Replace("\\", "/") + "/";
                string videoPrefix = "file://" + Config.CacheVideoDir.Replace("\\", "/") + "/";

                // 1. 缓存的语音
                if (e.Request.Url.StartsWith(voicePrefix))
                {
                    // A URL already mapped is skipped so the same key is not added to WebResources
                    // twice.
                    if (!this.Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        string localPath = System.IO.Path.Combine(Config.CacheVoiceDir, e.Request.Url.Replace(voicePrefix, ""));
                        // Relative segments such as ../ in the URL could resolve outside the cache
                        // folder, so those paths are rejected before any file is read.
                        if (IsInsideDirectory(Config.CacheVoiceDir, localPath) && System.IO.File.Exists(localPath))
                        {
                            var voiceFile = this.Chromium.GetLocalFile(System.IO.Path.Combine(Config.CacheVoiceDir, localPath));
                            if (voiceFile != null)
                            {
                                this.Chromium.WebResources.Add(e.Request.Url, voiceFile);
                            }
                        }
                    }
                }
                // 2. 缓存的视频
                else if (e.Request.Url.StartsWith(videoPrefix))
                {
                    if (!this.Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        string localPath = System.IO.Path.Combine(Config.CacheVideoDir, e.Request.Url.Replace(videoPrefix, ""));
                        if (IsInsideDirectory(Config.CacheVideoDir, localPath) && System.IO.File.Exists(localPath))
                        {
                            var videoFile = this.Chromium.GetLocalFile(System.IO.Path.Combine(Config.CacheVideoDir, localPath));
                            if (videoFile != null)
                            {
                                this.Chromium.WebResources.Add(e.Request.Url, videoFile);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("HandlerOnBeforeResourceLoad: " + ex.ToString());
            }
            finally
            {
                // Continue runs in finally, so every request proceeds, mapped or not, even after
                // an exception.
                e.Callback.Continue(true);
            }
        }

        /// <summary>
        /// Both paths are made absolute and compared case-insensitively; an empty baseDir means the
        /// current directory. Adding a trailing separator to the root stops C:\cache\voice2\x from
        /// matching a root of C:\cache\voice.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void SkinChatWindow_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Any failure while building or sending the page data is logged instead of
                // escaping the load event.
                SetJsContentWhenLoadSkinDataComplete();
            }
            catch (Exception ex)
            {
                LogHelper.Log("SkinChatWindow_OnLoadEnd: " + ex.ToString());
            }
        }

        private void SetJsContentWhenLoadSkinDataComplete()
        {
            var tempArgs = new Newtonsoft.Json.Linq.JObject();

            tempArgs.Add("AppTitle", AppSettingsHost.IconProvider.AppTitle);
            tempArgs.Add("AccountID", Config.AccountID);
            tempArgs.Add("operatorID", Config.OperatorID);
            tempArgs.Add("op", Config.OperatorName);
            tempArgs.Add("GroupID", Config.GroupID);

            tempArgs.Add("Host", Config.ServerURL);
            tempArgs.Add("UploadURL", Config.UploadURL);
            tempArgs.Add("FaceURL", Config.FaceURL);
            tempArgs.Add("AvatarURL", Config.AvatarURL);
            tempArgs.Add("Avatar", Config.Avatar);
            tempArgs.Add("MPHost", Config.MPHost);
            tempArgs.Add("WeChatHost", Config.WeChatHost);

            var role = OperatorCacheManager.GetCacheModel<Code.Models.RoleItem>("role" + Config.RoleID, "");
            // A role missing from the cache sends an empty permission string.
            tempArgs.Add("Permission", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));

            tempArgs.Add("CustomerFieldsName", Config.CustomerFieldsName);
            tempArgs.Add("CustomerVisibleFields", Config.CustomerVisibleFields);

            // The key is the string "permissionRemind4", since the number is appended to the text.
            var differPermissions = SettingCacheManager.GetCacheList<Code.Models.DictionaryItem>("permissionRemind" + 4, "");
            tempArgs.Add("PermissionRemind", JToken.FromObject(differPermissions));

            var operators = OperatorCacheManager.GetOperators();
            // A null operator list is sent as JSON null, not an empty array.
            tempArgs.Add("Operators", operators == null ? null : JToken.FromObject(operators));

            // The JSON is serialized twice: the first pass gives compact text, and the second
            // turns that text into a quoted JavaScript string literal, so {"a":1} arrives as the
            // string "{\"a\":1}", which the page must parse itself.
            this.ExecuteJavascript("layoutFrame.GetScriptValue(" + JsonConvert.SerializeObject(JsonConvert.SerializeObject(tempArgs, Formatting.None)) + ")");
        }
    }
}
