/*
 * Hosts the local LeaveMessage page in an embedded Chromium browser and connects it to the
 * client's settings. InitForm points the browser at the page, exposes WcClientObject to script and
 * subscribes the load, request, popup and drag handlers. Requests under the virtual host's
 * cachevoice and cachevideo paths are mapped to files in the cache directories. GetCacheFilePath
 * keeps those lookups inside the matching directory, and each found file is added to WebResources
 * when its URL isn't there yet. After each load ends, UpdateJSData hands operator settings to
 * script as one JSON argument, and WndProc opens dev tools from a system-menu item that L_Load
 * adds.
 */
using System;
using System.Collections.Generic;
using Net.HtmlUI;
using System.Windows.Forms;
using WCClient.Code;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using Newtonsoft.Json;
using Chromium.Event;
using Chromium;

namespace WCClient.Forms
{
    public partial class frmLeaveMessage : WinFormium
    {
        void InitForm()
        {
            // A missing cache directory is only logged and setup carries on.
            if (!System.IO.Directory.Exists(Config.CacheDir))
            {
                Code.Common.LogHelper.Log(Resources.Strings.CheckDirectoryPermissions);
            }
            Icon = Properties.Resources.Logo;

            this.StartPosition = FormStartPosition.CenterScreen;
            string url = $"{Config.LocalServiceURL}/LeaveMessage.html{Code.Common.CheckData.GetVersionURLParams()}";
            this.InitialUrl = url;
            this.Text = Resources.Strings.LeaveMessage;
            // Script on the page reaches WcClientObject through the global name "WeChatClient".
            Chromium.GlobalObject.Add("WeChatClient", WcClientObject);
            //加载结束后，发送信息给js
            LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            RequestHandler.OnBeforeResourceLoad += RequestHandler_OnBeforeResourceLoad;
            Chromium.LifeSpanHandler.OnBeforePopup += LifeSpanHandler_OnBeforePopup;
            DragHandler.OnDragEnter += (o, e) => e.SetReturnValue(true);
        }

        private void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // Returning true keeps Chromium from opening its own popup window; a non-empty
                // target URL is opened through OpenBrowser instead, and an empty one is simply
                // dropped.
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl))
                    Code.Common.CheckData.OpenBrowser(e.TargetUrl);
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log("frmLeaveMessage OnBeforePopup error: " + ex.ToString());
            }
        }

        private void RequestHandler_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                string voicePrefix = AppGlobal.VirtualHostName + "/cachevoice/";
                string videoPrefix = AppGlobal.VirtualHostName + "/cachevideo/";
                //缓存语音，需判断文件是否存在
                if (e.Request.Url.StartsWith(voicePrefix))
                {
                    // A URL already in WebResources skips the disk lookup.
                    if (!Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        // Replace strips every occurrence of the prefix, so
                        // "host/cachevoice/a/b.amr" becomes "a/b.amr"; a null path means the
                        // result would fall outside the cache directory.
                        string path = GetCacheFilePath(Config.CacheVoiceDir, e.Request.Url.Replace(voicePrefix, ""));
                        if (path != null && System.IO.File.Exists(path))
                        {
                            // path is already absolute, so Path.Combine returns it unchanged.
                            var file = Chromium.GetLocalFile(System.IO.Path.Combine(Config.CacheVoiceDir, path));
                            if (file != null)
                                Chromium.WebResources.Add(e.Request.Url, file);
                        }
                    }
                }
                else if (e.Request.Url.StartsWith(videoPrefix))
                {
                    if (!Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        string path = GetCacheFilePath(Config.CacheVideoDir, e.Request.Url.Replace(videoPrefix, ""));
                        if (path != null && System.IO.File.Exists(path))
                        {
                            var file = Chromium.GetLocalFile(System.IO.Path.Combine(Config.CacheVideoDir, path));
                            if (file != null)
                                Chromium.WebResources.Add(e.Request.Url, file);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log("frmLeaveMessage OnBeforeResourceLoad error: " + ex.ToString());
            }
            finally
            {
                // The request always continues, even after an exception or for URLs outside both
                // prefixes.
                e.Callback.Continue(true);
            }
        }

        private static string GetCacheFilePath(string baseDir, string relativePath)
        {
            // An empty or null baseDir resolves against the current directory.
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, relativePath));
            // The trailing separator stops a sibling such as "C:\cache2" from passing as inside
            // "C:\cache".
            string prefix = root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? root : root + System.IO.Path.DirectorySeparatorChar;
            // With root "C:\cache", the relative path "..\x.txt" resolves to "C:\x.txt", fails the
            // case-insensitive prefix test and yields null.
            return full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? full : null;
        }

        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Failures here are logged instead of being allowed to escape the load-end
                // handler.
                UpdateJSData();
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log("frmLeaveMessage OnLoadEnd error: " + ex.ToString());
            }
        }

        void UpdateJSData()
        {
            JObject json = new JObject();
            json.Add("AppTitle", AppInfo.AppTitle);
            json.Add("AccountID", Config.AccountID);
            json.Add("OperatorID", Config.OperatorID);
            json.Add("OperatorName", Config.OperatorName);
            json.Add("GroupID", Config.GroupID);
            json.Add("ServerURL", Config.ServerURL);
            json.Add("UploadURL", Config.UploadURL);
            json.Add("FaceURL", Config.FaceURL);
            json.Add("AvatarURL", Config.AvatarURL);
            json.Add("Avatar", Config.Avatar);
            json.Add("MPHost", Config.MPHost);
            json.Add("WeChatHost", Config.WeChatHost);

            // A missing cached role sends an empty RightString rather than failing.
            var role = OperatorCacheManager.GetCacheModel<RoleItem>(Res.Fmt_RoleID + Config.RoleID);
            json.Add("RightString", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
            json.Add("CustomerFieldsName", Config.CustomerFieldsName);
            json.Add("CustomerVisibleFields", Config.CustomerVisibleFields);
            var widList = WCClient.Code.SettingCacheManager.GetCacheList<DictionaryItem>(Res.Fmt_WidType + (int)DictionaryDataType.WorkInfoType);
            json.Add("WidTypeListString", JToken.FromObject(widList));
            List<SimpleOperatorItem> operatorList = null;
            operatorList = OperatorCacheManager.GetOperators();
            // A null operator list is sent as a JSON null.
            json.Add("OperatorListString", operatorList == null ? null : JToken.FromObject(operatorList));
            // The compact JSON is placed between the script-call prefix and the closing bracket,
            // forming a single JavaScript call.
            ExecuteJavascript($"{Res.strCallJavascript}{JsonConvert.SerializeObject(json, Formatting.None)}{Res.strRightBracket}");
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The base handler runs first; only the dev-tools menu command opens the inspector.
            if (m.Msg == Notify.WM_SYSCOMMAND && m.WParam.ToInt32() == Notify.IDM_DEVTOOLS)
            {
                Chromium.ShowDevTools(null);
            }
        }

        private void L_Load(object sender, EventArgs e)
        {
            // The dev-tools menu item exists only when AppGlobal reports dev tools enabled, so
            // WndProc never receives that command otherwise.
            if(AppGlobal.DevToolsEnabled())
                Notify.AddDevToolsMenu(this);
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit dispose, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Opens the form maximized with a minimum size and wires Load to L_Load; InitForm sets
        /// StartPosition and Text again.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmLeaveMessage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 729);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MinimumSize = new System.Drawing.Size(772, 648);
            this.Name = Resources.Strings.LeaveMessage;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = Resources.Strings.LeaveMessage;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.L_Load);
            this.ResumeLayout(false);

        }
    }
}
