/*
 * Shows one visitor's chat history in a Chromium-hosted window and acts as the native side of that
 * page. The constructor exposes several global JavaScript functions and hooks browser events. When
 * a load ends, LoadHandler_OnLoadEnd sends the operator and server settings to the page through
 * BindRecord. The page then calls ReadFile, which loads history for VisitorID on a background
 * thread and calls BindRecord again with the records. Voice messages are downloaded, converted to
 * MP3 in the voice cache and given a URL that RequestHandler_OnBeforeResourceLoad maps back to the
 * cached file.
 */
namespace WCClient.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using WCClient;
    using WCClient.Code;
    using WCClient.Code.Data;
    using WCClient.Code.Common;
    using System.Web;
    using WCClient.Forms;
    using WCClient.Code.Models;
    using System.IO;
    using Newtonsoft.Json.Linq;
    using Chromium.Event;
    using Newtonsoft.Json;
    using Chromium.WebBrowser;
    using Net.HtmlUI;

    /// <summary>
    /// 聊天记录查看
    /// </summary>
    public class frmViewHistory : Formium
    {
        #region Members
        /// <summary>
        /// 访客ID
        /// </summary>
        public string VisitorID;
        /// <summary>
        /// 会话ID
        /// </summary>
        public long SessionID;

        private System.ComponentModel.IContainer components = null;

        #endregion
        /// <summary>
        /// Every JavaScript function and browser handler is attached here before the page can call
        /// it, so nothing the page invokes goes unhandled.
        /// </summary>
        public frmViewHistory()
            : base("")
        {
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            //设置窗口的标题图标
            this.Icon = (System.Drawing.Icon)AppSettingsHost.IconProvider.GetWindowIcon();

            // Callers must set VisitorID before the page calls ReadFile, because SendHistoryRecord
            // reads it only at that moment.
            VisitorID = string.Empty;
            SessionID = 0;

            // Load end pushes settings to the page, and the resource hook below serves cached
            // voice and video files for the page's special URLs.
            this.LoadHandler.OnLoadEnd += new Chromium.Event.CfxOnLoadEndEventHandler(this.LoadHandler_OnLoadEnd);
            this.RequestHandler.OnBeforeResourceLoad += new CfxOnBeforeResourceLoadEventHandler(this.RequestHandler_OnBeforeResourceLoad);

            // Each AddFunction adds a global function to the page whose Execute event runs the
            // matching handler in this form, with the page's call arguments in e.Arguments.
            this.Chromium.GlobalObject.AddFunction("Debug").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(this.Debug_Execute);

            this.Chromium.GlobalObject.AddFunction("ScanRecord").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(ScanRecord_Execute);
            this.Chromium.GlobalObject.AddFunction("PlayVoice").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(PlayVoice_Execute);
            this.Chromium.GlobalObject.AddFunction("ReadFile").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(ReadFile_Execute);
            this.Chromium.GlobalObject.AddFunction("PlayVoiceFromRecord").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(PlayVoiceFromRecord_Execute);
            this.Chromium.GlobalObject.AddFunction("EncodeRecord").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(EncodeRecord_Execute);

            InitializeComponent();

            // Context menus use the shared CustomMenuHandler methods, so this window shows the
            // same menu as the other browser forms that use them.
            this.ContextMenuHandler.OnBeforeContextMenu += new Chromium.Event.CfxOnBeforeContextMenuEventHandler(WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu);
            this.ContextMenuHandler.OnContextMenuCommand += new CfxOnContextMenuCommandEventHandler(WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand);

            // Links that would open a new browser window are sent to the system browser instead
            // (see LifeSpanHandler_OnBeforePopup).
            this.LifeSpanHandler.OnBeforePopup += new Chromium.Event.CfxOnBeforePopupEventHandler(LifeSpanHandler_OnBeforePopup);

            // In CEF, returning true from OnDragEnter cancels the drag, so items dragged onto the
            // window are not handed to the page.
            this.DragHandler.OnDragEnter += new CfxOnDragEnterEventHandler((object sender, CfxOnDragEnterEventArgs args) => {
                args.SetReturnValue(true);
            });
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs args)
        {
            try
            {
                // Returning true tells CEF not to create the popup; the URL, if it is not empty,
                // is opened in the default browser, so an empty TargetUrl just blocks the popup.
                args.SetReturnValue(true);
                if (!string.IsNullOrEmpty(args.TargetUrl))
                {
                    //在默认浏览器中打开
                    WCClient.Code.Common.CheckData.OpenBrowser(args.TargetUrl);
                }
            }
            catch (System.Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("frmViewHistory.OnBeforePopup出错:" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadFile_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The delegate's BeginInvoke runs SendHistoryRecord on a thread-pool thread so the
                // JavaScript call returns at once; SendHistoryRecord catches and logs its own
                // errors.
                new Action(this.SendHistoryRecord).BeginInvoke(null, null);
            }
            catch (System.Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("frmViewHistory.OnbtnReadFile_Click出错:" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PlayVoice_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            // The first argument must be a JSON string with "file" and "id"; a missing or empty
            // "file" does nothing.
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                JObject data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
                if (data != null)
                {
                    int targetSession = WCClient.Code.Common.CheckData.Check_Int(data["targetSession"]);

                    string filename = WCClient.Code.Common.CheckData.Check_String(data["file"]);
                    string clientId = WCClient.Code.Common.CheckData.Check_String(data["id"]);
                    bool empty = string.IsNullOrEmpty(filename);
                    if (!empty)
                    {
                        try
                        {
                            // A bare file name is turned into a server download URL; for example,
                            // file "a.amr" and id "c1" give
                            // DownloadURL?file=a.amr&download=c1&accountID=…&sid=…&opId=… with the
                            // current Config values.
                            if (!filename.StartsWith("http", StringComparison.OrdinalIgnoreCase) && !filename.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                            {
                                filename = WCClient.Code.Config.DownloadURL + "?file=" + filename + "&download=" + clientId + "&accountID=" + WCClient.Code.Config.AccountID + "&sid=" + WCClient.Code.Config.SID + "&opId=" + WCClient.Code.Config.OperatorID;
                            }

                            // The file or URL is handed to the default browser, so the download or
                            // playback happens outside this window.
                            WCClient.Code.Common.CheckData.OpenBrowser(filename);
                        }
                        catch (System.Exception ex)
                        {
                            WCClient.Code.Common.LogHelper.Log("按需下载语音文件出错：" + ex.ToString());
                        }
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ScanRecord_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // The parsed object is captured by the worker below, which adds "playUrl" to
                    // it and sends the whole object back to the page.
                    JObject data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
                    if (data != null)
                    {
                        // Download and transcoding run on a thread-pool thread so the page and
                        // window stay responsive.
                        new Action(delegate
                        {
                            bool success = false;
                            try
                            {
                                int targetSession = WCClient.Code.Common.CheckData.Check_Int(data["targetSession"]);
                                string name = WCClient.Code.Common.CheckData.Check_String(data["name"]);
                                string source = WCClient.Code.Common.CheckData.Check_String(data["path"]);
                                // The cache path is built from the page-supplied name;
                                // IsInsideFolder rejects names such as "..\\x" that resolve
                                // outside CacheVoiceDir, and the method then returns after
                                // logging, so the page gets no reply.
                                string mp3File = Path.Combine(WCClient.Code.Config.CacheVoiceDir, name + ".mp3");
                                if (!IsInsideFolder(WCClient.Code.Config.CacheVoiceDir, mp3File))
                                {
                                    WCClient.Code.Common.LogHelper.Log("语音文件名无效");
                                    return;
                                }

                                // The extension check is case-sensitive, so only a lowercase
                                // ".amr" is converted and every other source is played from its
                                // own path.
                                if (Path.GetExtension(source) == ".amr")
                                {
                                    // An MP3 that is already in the cache is reused, so each voice
                                    // file is downloaded and converted at most once while the
                                    // cache keeps it.
                                    if (!File.Exists(mp3File))
                                    {
                                        string amrFile = Path.Combine(WCClient.Code.Config.CacheVoiceDir, name + ".amr");
                                        if (!IsInsideFolder(WCClient.Code.Config.CacheVoiceDir, amrFile))
                                        {
                                            WCClient.Code.Common.LogHelper.Log("语音文件名无效");
                                            return;
                                        }
                                        // The AMR file is downloaded only when it is not already
                                        // cached; a failed download stops the whole request.
                                        if (!File.Exists(amrFile))
                                        {
                                            if (!DownLoadFile.DownloadFile(amrFile, source))
                                            {
                                                WCClient.Code.Common.LogHelper.Log("语音文件下载失败");
                                                return;
                                            }
                                        }

                                        // ffmpeg.exe converts the AMR file into a 128 kbps MP3 at
                                        // mp3File; if conversion fails, the page is not called
                                        // back.
                                        VAEncoder encoder = new VAEncoder();
                                        encoder.FFmpegPath = "ffmpeg.exe";
                                        VAFile vaFile = new VAFile(amrFile);
                                        if (!encoder.EncodeVA(vaFile, QuickAudioEncodingCommands.MP3128Kbps, mp3File).Success)
                                        {
                                            WCClient.Code.Common.LogHelper.Log("语音文件转码失败");
                                            return;
                                        }
                                    }

                                    // The play URL points into ResourceAppPath, which
                                    // RequestHandler_OnBeforeResourceLoad maps to the cache; for
                                    // example, name "v1" gives ResourceAppPath + "v1.mp3", served
                                    // from CacheVoiceDir\v1.mp3.
                                    data["playUrl"] = WCClient.Code.Config.ResourceAppPath + name + ".mp3";
                                }
                                else
                                {
                                    data["playUrl"] = source;
                                }

                                success = true;
                                // ExecuteJavascript is called through the form's BeginInvoke so it
                                // runs on the UI thread and not on the worker thread.
                                this.BeginInvoke(new Action(delegate
                                {
                                    if (success)
                                    {
                                        this.ExecuteJavascript("OnVoiceReady(" + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + ")");
                                    }
                                    else
                                    {
                                        this.ExecuteJavascript("ShowTips('" + Localization.StringResources.LocalizedText26() + "')");
                                    }
                                }));
                            }
                            catch (System.Exception ex)
                            {
                                // Worker errors are only logged; the page receives no OnVoiceReady
                                // call for that request.
                                WCClient.Code.Common.LogHelper.Log("frmViewHistory.wv_ScanRecord出错:" + ex.ToString());
                            }
                        }).BeginInvoke(null, null);
                    }
                }
            }
            catch (System.Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("frmViewHistory.wv_ScanRecord出错:" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PlayVoiceFromRecord_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // The argument arrives URL-encoded; after decoding, a non-empty value is
                    // opened in the default browser.
                    string filename = System.Web.HttpUtility.UrlDecode(((object[])e.Arguments)[0].ToString());
                    if (!string.IsNullOrEmpty(filename))
                    {
                        WCClient.Code.Common.CheckData.OpenBrowser(filename);
                    }
                }
            }
            catch (System.Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("frmViewHistory.wv_Notification出错:" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void frmViewHistory_Load(object sender, EventArgs e)
        {
            // Only the three account IDs listed here get the extra system-menu item; choosing it
            // is handled in WndProc.
            if (WCClient.Code.Config.AccountID == 100000L ||
                WCClient.Code.Config.AccountID == 100005L ||
                WCClient.Code.Config.AccountID == 100162L)
            {
                App.SystemMenu.SystemMenuHelper.AddMenuItems(this);
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first so normal window messages keep working; the custom
            // system-menu command then opens the developer tools.
            base.WndProc(ref m);
            if (m.Msg == App.SystemMenu.SystemMenuHelper.WmSysCommand && (int)m.WParam == App.SystemMenu.SystemMenuHelper.CustomItemId)
            {
                this.Chromium.ShowDevTools();
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void EncodeRecord_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // The URL-decoded argument goes to the shared frmPictureViewer instance, which
                    // displays the picture in its own window.
                    string str = System.Web.HttpUtility.UrlDecode(((object[])e.Arguments)[0].ToString());
                    frmPictureViewer.Instance.ShowPicture(str);
                }
            }
            catch (System.Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("Formium.wv_Notification出错:" + ex.ToString());
            }
        }

        /// <summary>
        /// 载入时处理
        /// </summary>
        /// <param name="sender">发件人</param>
        /// <param name="e">事件参数</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // The page's BindRecord receives this settings object here and, later, an object
                // holding "record" from SendHistoryRecord, so it must handle both shapes.
                JObject data = new JObject();

                data.Add("uishow", JToken.FromObject(WCClient.Code.Config.UserSetting));
                data.Add("stateInfo", WCClient.Code.Config.WebURL);
                data.Add("serviceIP", WCClient.Code.Config.ServerDomain);
                data.Add("style", WCClient.Code.Config.StyleURL);
                data.Add("opId", WCClient.Code.Config.OperatorID);
                data.Add("opName", WCClient.Code.Config.OperatorName);
                data.Add("accId", WCClient.Code.Config.AccountID);
                data.Add("accPermiss", PermissionHelper.GetAccountPermissionString(WCClient.Code.Config.AccountPermission));
                data.Add("target", WCClient.Code.Config.ServerURL);
                data.Add("imgServ", WCClient.Code.Config.UploadURL);
                data.Add("avatar", WCClient.Code.Config.Avatar);
                data.Add("faceFile", WCClient.Code.Config.FaceURL);
                data.Add("avatarPriv", WCClient.Code.Config.AvatarURL);
                data.Add("appTitle", AppSettingsHost.IconProvider.AppTitle);
                data.Add("groupId", WCClient.Code.Config.GroupID);
                data.Add("mpHost", WCClient.Code.Config.MPHost);
                data.Add("wechatHost", WCClient.Code.Config.WeChatHost);

                // The role cache key is "_" followed by the role ID (role 7 gives "_7"); if no
                // role is cached, "rolePriv" is an empty string.
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>("_" + WCClient.Code.Config.RoleID, "");
                data.Add("rolePriv", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));

                // The object is serialized as compact JSON and inserted as the argument of the
                // BindRecord call, so the page gets it as an object literal.
                this.ExecuteJavascript("BindRecord(" + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + ")");
            }
            catch (System.Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("frmViewHistory.OnWBLoadEnd出错:" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RequestHandler_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                // Two URL prefixes are mapped onto local caches: ResourceAppPath to voice files
                // and ResourceServerPath to video files; any other URL loads normally.
                if (e.Request.Url.StartsWith(WCClient.Code.Config.ResourceAppPath))
                {
                    // A URL is registered in WebResources only once; later requests for it are
                    // served from that map without checking the disk again.
                    if (!this.Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        //本地语音文件
                        string tmpFile = System.IO.Path.Combine(WCClient.Code.Config.CacheVoiceDir, e.Request.Url.Replace(WCClient.Code.Config.ResourceAppPath, ""));
                        // The URL prefix is removed to get a file name inside the cache; paths
                        // that resolve outside the folder, and files that do not exist, are not
                        // registered.
                        if (IsInsideFolder(WCClient.Code.Config.CacheVoiceDir, tmpFile) && System.IO.File.Exists(tmpFile))
                        {
                            WebResource tmpWebResource = (WebResource)this.Chromium.GetLocalFile(System.IO.Path.Combine(WCClient.Code.Config.CacheVoiceDir, tmpFile));
                            if (tmpWebResource != null)
                            {
                                this.Chromium.WebResources.Add(e.Request.Url, tmpWebResource);
                            }
                        }
                    }
                }
                else if (e.Request.Url.StartsWith(WCClient.Code.Config.ResourceServerPath))
                {
                    if (!this.Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        //本地视频文件
                        string tmpFile = System.IO.Path.Combine(WCClient.Code.Config.CacheVideoDir, e.Request.Url.Replace(WCClient.Code.Config.ResourceServerPath, ""));
                        if (IsInsideFolder(WCClient.Code.Config.CacheVideoDir, tmpFile) && System.IO.File.Exists(tmpFile))
                        {
                            WebResource tmpWebResource = (WebResource)this.Chromium.GetLocalFile(System.IO.Path.Combine(WCClient.Code.Config.CacheVideoDir, tmpFile));
                            if (tmpWebResource != null)
                            {
                                this.Chromium.WebResources.Add(e.Request.Url, tmpWebResource);
                            }
                        }
                    }
                }
                // The request continues on every normal path, whether or not a local resource was
                // registered.
                e.Callback.Continue(true);
            }
            catch (System.Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("frmViewHistory.wv_BeforeResourceLoaded出错:" + ex.ToString());
            }
        }

        /// <summary>
        /// JS Debug
        /// </summary>
        /// <param name="sender">发件人</param>
        /// <param name="e">事件参数</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Debug_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            // Lets page script open the developer tools, the same action as the custom system-menu
            // item.
            this.ShowDevTools();
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit dispose, before the base
            // Formium cleanup runs.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets a fixed client size of 832×591 centred on screen and wires Load, which adds the
        /// optional system-menu item.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmViewHistory
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(832, 591);
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new Padding(2);
            this.Name = "frmViewHistory";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "消息记录";
            this.Load += new System.EventHandler(this.frmViewHistory_Load);
            this.ResumeLayout(false);
        }

        #region Others

        /// <summary>
        /// Both paths are made absolute and the root gets a trailing separator, so "C:\cache2\a"
        /// does not count as inside "C:\cache". The root itself is not inside either, and an empty
        /// baseDir means the current directory. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SendHistoryRecord()
        {
            try
            {
                // Only payload.data is serialized; the anonymous wrapper just holds the JObject
                // that is sent to the page.
                var payload = new { data = new JObject() };
                Dictionary<TmpSessionItem, List<TmpMessageItem>> activeMsgList = null;
                // History for the current VisitorID comes back as a map from each session to its
                // list of messages.
                activeMsgList = WCClient.Code.Data.HistoryData.GetHistoryRecord(this.VisitorID, 0, 0);

                JArray activeRecord = null;
                // With no history, "record" is added with a null value, so the page receives
                // record: null and not an empty array.
                if (activeMsgList != null && activeMsgList.Count > 0)
                {
                    activeRecord = new JArray();
                    foreach (KeyValuePair<TmpSessionItem, List<TmpMessageItem>> item in activeMsgList)
                    {
                        JObject tmp = new JObject();
                        // Each session becomes one object holding "session" and "message", in the
                        // order the dictionary enumerates them.
                        tmp.Add("session", JToken.FromObject(item.Key));
                        tmp.Add("message", JToken.FromObject(item.Value));

                        activeRecord.Add(tmp);
                    }
                }

                payload.data.Add("record", activeRecord);

                // The form may have closed while history was loading; without a live handle,
                // BeginInvoke cannot post back, so the result is dropped.
                if (!this.IsHandleCreated || this.IsDisposed) return;

                this.BeginInvoke(new Action(delegate
                {
                    // Unlike the settings call in LoadHandler_OnLoadEnd, this serialization uses
                    // Consts.DateTimeConverter, so dates in sessions and messages use that
                    // converter's format.
                    this.Chromium.ExecuteJavascript("BindRecord(" + JsonConvert.SerializeObject(payload.data, Newtonsoft.Json.Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ")");
                }));

            }
            catch (System.Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("frmViewHistory.OnbtnReadFile_Click出错:" + ex.ToString());
            }
        }
        #endregion
        #region Methods
        #endregion
    }
}
