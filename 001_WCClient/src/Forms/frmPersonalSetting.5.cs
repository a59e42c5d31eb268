/*
 * Connects the personal settings page, hosted in an embedded Chromium browser, with the client's
 * stored settings. When the page finishes loading, the form gathers the current values into one
 * JSON object and passes it to the page's Settings.SettingsLoaded. The page then calls back into
 * the V8 handlers here, each with a JSON string as its first argument; each handler parses it,
 * writes through Settings.Default or Config, and answers with another Settings.* script call.
 * SaveNewMsg and SetSoundFile run on the calling thread, whereas the three Update handlers save on
 * a thread-pool thread and marshal the reply back with BeginInvoke. Requests under one fixed URL
 * prefix are mapped to cached local files, and a system-menu command opens developer tools.
 */
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using Chromium.Remote;
using Chromium.Remote.Event;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using System.IO;
using Net.HtmlUI;

namespace WCClient.Forms
{
    public partial class frmPersonalSetting : Formium
    {
        #region JS交互处理
        /// <summary>
        /// Saves one setting given as {paramname, paramvalue} and reports success to the page,
        /// synchronously, unlike the Update handlers below. A null parse result ends the call
        /// silently. A missing paramname throws and is only logged, so the page gets no reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveNewMsg(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // e.Arguments[0] is read as a JSON string; a missing argument or invalid JSON
                // throws here and ends in the log line below.
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (obj == null)
                    return;

                string kind = obj["paramname"].ToString();
                object objvalue = obj["paramvalue"];

                if (String.Compare(kind, "ChatListTimeout") == 0)
                {
                    int idlesec = CheckData.Check_Int(objvalue);
                    // Only values above 2880 are replaced, and by 720 rather than by the cap: 3000
                    // becomes 720, while 2880 and anything lower pass through unchanged.
                    idlesec = ((idlesec > 2880) ? 720 : idlesec);
                    Settings.Default.ChatListTimeout = idlesec;
                    // objvalue is swapped for the adjusted int, so the generic update below
                    // receives the same number that was just assigned instead of the raw token.
                    objvalue = idlesec;
                }

                CheckData.UpdatePropertyValue(kind, objvalue);
                Settings.Default.Save();

                // The success text is inserted into a single-quoted JavaScript string literal as
                // it stands.
                this.ExecuteJavascript("Settings.OnSettingSaved('" + SettingLang.SaveSucceeded + "');");
            }
            catch (Exception ex)
            {
                LogHelper.Log("SaveNewMsg Exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Lets the user pick a replacement sound for one reminder kind, copies it into
        /// Config.CustomSoundDir under a fixed name for that kind, records the path with
        /// Config.UpdateSettings and tells the page through Settings.OnSoundFileChanged. Here
        /// paramname carries a RemindKind number, not a setting name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetSoundFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (obj == null)
                    return;

                int kind = CheckData.Check_Int(obj["paramname"]);

                OpenFileDialog fd = new OpenFileDialog();
                fd.Filter = SoundLang.FileFilter;

                string newsoundpath = "";

                // Cancelling the dialog returns without any script call, so the page keeps its old
                // path and gets no reply.
                if (fd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                newsoundpath = fd.FileName;

                FileInfo fileinfo = new FileInfo(newsoundpath);

                // The size is checked against Config.Sound_Size_Max before anything is copied, so
                // a rejected file leaves the existing custom sound and its setting untouched.
                if (fileinfo.Length > Config.Sound_Size_Max)
                {
                    this.ExecuteJavascript("Settings.OnSoundFileError('" + SoundLang.FileTooLarge + "');");
                    return;
                }

                string destsoundfile = "";
                string settingname = "";

                // Any number other than NewMsg, NewVisitor or NewWait takes the NewChat branch;
                // for example, an unknown kind 9 overwrites newchat.wav and sets NewChatSoundFile.
                switch (kind)
                {
                    case (int)RemindKind.NewMsg:
                        destsoundfile = "newmsg";
                        settingname = "NewMsgSoundFile";
                        break;
                    case (int)RemindKind.NewVisitor:
                        destsoundfile = "newvisitor";
                        settingname = "NewVisitorSoundFile";
                        break;
                    case (int)RemindKind.NewWait:
                        destsoundfile = "newwait";
                        settingname = "NewWaitSoundFile";
                        break;
                    case (int)RemindKind.NewChat:
                    default:
                        destsoundfile = "newchat";
                        settingname = "NewChatSoundFile";
                        break;
                }

                string destsoundpath = Path.Combine(Config.CustomSoundDir, destsoundfile + ".wav");

                // The target name is fixed per kind and overwrite is true, so choosing a second
                // file for the same kind replaces the first on disk. The .wav extension is applied
                // whatever the source file's format.
                File.Copy(newsoundpath, destsoundpath, true);

                JObject json = new JObject();
                // The reply echoes the incoming kind number, not the branch the switch chose, so
                // in the default case the page receives its original number together with the
                // newchat path.
                json.Add("paramname", kind);
                json.Add("paramvalue", destsoundpath);

                Dictionary<string, object> newsettings = new Dictionary<string, object>();
                newsettings.Add(settingname, destsoundpath);

                Config.UpdateSettings(newsettings);

                this.ExecuteJavascript("Settings.OnSoundFileChanged(" + JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.None) + ");");
            }
            catch (Exception ex)
            {
                LogHelper.Log("SetSoundFile Exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Plays the sound currently configured for the RemindKind number in paramname. Any integer
        /// is cast without a range check and passed to Config.GetSoundFile; when the returned path
        /// does not exist, nothing plays and nothing is reported.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PlaySound(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (obj == null)
                    return;

                int kind = CheckData.Check_Int(obj["paramname"]);

                string soundfile = Config.GetSoundFile((RemindKind)kind);

                if (File.Exists(soundfile))
                    SoundPlayer.PlaySoundFile(soundfile);
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetSoundFile Exception: " + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowDevToolsClick(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // This is the route to developer tools triggered from the page. The system-menu route
            // in WndProc calls ShowDevTools on the Chromium control instead of the form.
            this.ShowDevTools(null);
        }

        /// <summary>
        /// Saves the proxy fields from one flat object on a thread-pool thread, then confirms on
        /// the UI thread. Only the parsing happens on the calling thread; conversion errors inside
        /// the worker are logged there and leave the page without a reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateProxySetting(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (obj == null)
                    return;

                // Delegate BeginInvoke queues the lambda to the thread pool and returns at once,
                // so the V8 callback is not held up by Save. The captured obj is read only once
                // the worker runs.
                new Action(() =>
                    {
                        try
                        {
                            Settings.Default.UseProxy = CheckData.Check_Int(obj["UseProxy"]);//代理方式
                            Settings.Default.ProxyAddress = CheckData.Check_String(obj["ProxyAddress"]);//代理设置：地址
                            Settings.Default.ProxyPort = CheckData.Check_Int(obj["ProxyPort"]);//代理设置：端口
                            Settings.Default.ProxyUsername = CheckData.Check_String(obj["ProxyUsername"]);//代理设置：用户名
                            Settings.Default.ProxyPassword = CheckData.Check_String(obj["ProxyPassword"]);//代理设置：密码
                            Settings.Default.Save();

                            // The handle and disposal check keeps Control.BeginInvoke from
                            // throwing if the form closed while saving. In that case the values
                            // are still saved, but no confirmation is sent.
                            if (this.IsHandleCreated && !this.IsDisposed)
                                this.BeginInvoke(new Action(OnSettingSaved));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("UpdateSetting Exception: " + ex.ToString());
                        }
                    }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("UpdateSetting Exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Applies a batch, given as a JSON array of {paramname, paramvalue} objects, through one
        /// Config.UpdateSettings call off the UI thread. It then confirms and raises
        /// AppGlobal.SettingUpdate through OnSettingsSaved.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateSettings(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Input that does not deserialize as a JSON array fails here on the calling thread
                // and is logged by the outer catch.
                JArray paramlist = JsonConvert.DeserializeObject<JArray>(e.Arguments[0].ToString());
                if (paramlist == null)
                    return;

                new Action(() =>
                    {
                        try
                        {
                            Dictionary<string, object> newsettings = new Dictionary<string, object>();

                            // Each element is cast to JObject, and Dictionary.Add throws on a
                            // repeated paramname. Either failure, such as a number in the array or
                            // the same name twice, stops the batch before Config.UpdateSettings
                            // runs, so none of it is applied and the exception is only logged.
                            foreach (JObject obj in paramlist)
                            {
                                newsettings.Add(obj["paramname"].ToString(), obj["paramvalue"]);
                            }

                            Config.UpdateSettings(newsettings);

                            if (this.IsHandleCreated && !this.IsDisposed)
                                this.BeginInvoke(new Action(OnSettingsSaved));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("UpdateSetting Exception: " + ex.ToString());
                        }
                    }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("UpdateSetting Exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Saves a single {paramname, paramvalue} pair through Config.UpdateSetting on a
        /// thread-pool thread. Then, on the UI thread, it confirms to the page, calls
        /// HotKeyScreenShot_Reg on the main form when the setting was ScreenShortCut, and raises
        /// AppGlobal.SettingUpdate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateSetting(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (obj == null)
                    return;

                new Action(() =>
                    {
                        try
                        {
                            string paramname = obj["paramname"].ToString();
                            // ToString is applied to the token, so paramvalue is always a string
                            // here, even for numeric or boolean settings; a missing paramvalue
                            // throws and is logged.
                            string paramvalue = obj["paramvalue"].ToString();
                            // The page sends the screenshot shortcut as text. When Check_ShortCut
                            // parses it, the stored value becomes newkey and newmod joined by a
                            // comma: newkey 65 and newmod 2 give "65,2". Empty or unparsable text
                            // is stored exactly as received.
                            if (String.Compare(paramname, "ScreenShortCut") == 0)
                            {
                                int newkey = 0;
                                int newmod = 0;
                                if (!String.IsNullOrEmpty(paramvalue)
                                    && CheckData.Check_ShortCut(paramvalue, ref newkey, ref newmod))
                                {
                                    paramvalue = newkey + "," + newmod;
                                }
                            }

                            Config.UpdateSetting(paramname, paramvalue);

                            if (this.IsHandleCreated && !this.IsDisposed)
                                this.BeginInvoke(new Action(() =>
                                    {
                                        OnSettingSaved();

                                        if (String.Compare(paramname, "ScreenShortCut") == 0)
                                        {
                                            // Forms are matched by their Name property, and every
                                            // open form named frmMain gets
                                            // HotKeyScreenShot_Reg(false) after the new value has
                                            // been stored.
                                            for (int i = 0; i < Application.OpenForms.Count; i++)
                                            {
                                                if (Application.OpenForms[i].Name == "frmMain")
                                                    (Application.OpenForms[i] as frmMain).HotKeyScreenShot_Reg(false);
                                            }
                                        }

                                        // Unlike UpdateProxySetting, this path raises the global
                                        // settings-change call, but only after the page has been
                                        // told and the hotkey handled.
                                        AppGlobal.SettingUpdate(null, null);
                                    }));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("UpdateSetting Exception: " + ex.ToString());
                        }
                    }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("UpdateSetting Exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// This runs on the UI thread because the worker lambdas post it with BeginInvoke; it sends
        /// the same success reply that SaveNewMsg sends inline.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSettingSaved()
        {
            this.ExecuteJavascript("Settings.OnSettingSaved('" + SettingLang.SaveSucceeded + "');");
        }

        /// <summary>
        /// Sends the same page reply as OnSettingSaved and adds AppGlobal.SettingUpdate with null
        /// arguments, which OnSettingSaved leaves out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSettingsSaved()
        {
            this.ExecuteJavascript("Settings.OnSettingSaved('" + SettingLang.SaveSucceeded + "');");
            AppGlobal.SettingUpdate(null, null);
        }
        #endregion

        #region CefBrowser 事件处理 
        /// <summary>
        /// For requests whose URL starts with a fixed remote prefix, looks for a file at the same
        /// relative path under Config.CacheVoiceDir. When the file exists, it is registered in
        /// Chromium.WebResources under the full request URL; for example, the prefix plus
        /// voice/1.mp3 is looked up as CacheVoiceDir combined with voice/1.mp3. URLs already
        /// present are skipped, so the Add call never meets a key it already holds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ChromiumWebBrowser_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs args)
        {
            try
            {
                bool isimgrequest = args.Request.Url.StartsWith("http://mobile.wx.qq.com/");

                if (isimgrequest && !this.Chromium.WebResources.ContainsKey(args.Request.Url))
                {
                    string newurl = Path.Combine(Config.CacheVoiceDir, args.Request.Url.Replace("http://mobile.wx.qq.com/", ""));

                    if (File.Exists(newurl))
                    {
                        WebResource webfile = this.Chromium.GetLocalFile(Path.Combine(Config.CacheVoiceDir, newurl));

                        if (webfile != null)
                            this.Chromium.WebResources.Add(args.Request.Url, webfile);
                    }
                }

                // Every request that reaches this point, whether matched or not, is let through
                // with Continue(true).
                args.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log("Chromium_OnBeforeResourceLoad Exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Collects current values from Config.UserSetting, Settings.Default and Config into one
        /// flat JSON object and hands it to the page's Settings.SettingsLoaded. Several keys, such
        /// as ChatListTimeout, ScreenShortCut and the proxy fields, match names the save handlers
        /// above look for. The sound entries carry the paths resolved by Config.GetSoundFile. This
        /// runs on each load end, so a reload sends a fresh snapshot.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Chromium_OnLoadEnd(object sender, CfxOnLoadEndEventArgs args)
        {
            try
            {
                JObject obj = new JObject();
                // JObject.Add throws on a duplicate key, so each key may appear only once in this
                // list. Any throw skips the SettingsLoaded call entirely and is only logged.
                obj.Add("AccountPermission", (JToken)PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                obj.Add("AutoRun", (JToken)Config.UserSetting.AutoRun);
                obj.Add("AutoLogin", (JToken)Config.UserSetting.AutoLogin);
                obj.Add("MainTopMost", (JToken)Config.UserSetting.MainTopMost);
                obj.Add("FastReplyQuoteWay", (JToken)Config.UserSetting.FastReplyQuoteWay);
                obj.Add("FastReplyInitState", (JToken)Config.UserSetting.FastReplyInitState);//快捷回复粘贴初始状态
                obj.Add("FastReplyDbClickSend", (JToken)Config.UserSetting.FastReplyDbClickSend);
                obj.Add("ShowMainShortCut", (JToken)Config.UserSetting.ShowMainShortCut);//主界面添加快捷按钮
                // HotKeyString turns the stored shortcut into display text, and UpdateSetting
                // parses the page's text back with Check_ShortCut before saving.
                obj.Add("ScreenShortCut", (JToken)CheckData.HotKeyString(Config.UserSetting.ScreenShortCut));//截屏快捷键
                obj.Add("SendShortCut", (JToken)Config.UserSetting.SendShortCut);//发送快捷键
                obj.Add("DefaultTranslateLng", (JToken)Config.UserSetting.DefaultTranslateLng);//翻译选项
                obj.Add("TranslateVMsg", (JToken)Config.UserSetting.TranslateVMsg);
                obj.Add("TranslateVLng", (JToken)Config.UserSetting.TranslateVLng);//翻译选项
                obj.Add("TranslateOMsg", (JToken)Config.UserSetting.TranslateOMsg);
                obj.Add("TranslateOLng", (JToken)Config.UserSetting.TranslateOLng);//翻译选项
                obj.Add("language", (JToken)Settings.Default.Language);
                obj.Add("NewChatRemind", (JToken)Config.UserSetting.NewChatRemind);//提示音播放方式
                obj.Add("NewChatTip", (JToken)Config.UserSetting.NewChatTip);
                obj.Add("NewChatSound", (JToken)Config.UserSetting.NewChatSound);
                obj.Add("NewChatSoundFile", (JToken)Config.GetSoundFile(RemindKind.NewChat));
                obj.Add("NewChatPop", (JToken)Config.UserSetting.NewChatPop);
                obj.Add("NewMsgRemind", (JToken)Config.UserSetting.NewMsgRemind);//提示音播放方式
                obj.Add("NewMsgTip", (JToken)Config.UserSetting.NewMsgTip);
                obj.Add("NewMsgSound", (JToken)Config.UserSetting.NewMsgSound);
                obj.Add("NewMsgSoundFile", (JToken)Config.GetSoundFile(RemindKind.NewMsg));
                obj.Add("NewMsgPop", (JToken)Config.UserSetting.NewMsgPop);
                obj.Add("UnreadMsgTip", (JToken)Config.UserSetting.UnreadMsgTip);
                obj.Add("NewVisitorRemind", (JToken)Config.UserSetting.NewVisitorRemind);//提示音播放方式
                obj.Add("NewVisitorTip", (JToken)Config.UserSetting.NewVisitorTip);
                obj.Add("NewVisitorSound", (JToken)Config.UserSetting.NewVisitorSound);
                obj.Add("NewVisitorSoundFile", (JToken)Config.GetSoundFile(RemindKind.NewVisitor));
                obj.Add("NewVisitorPop", (JToken)Config.UserSetting.NewVisitorPop);
                obj.Add("NewWaitRemind", (JToken)Config.UserSetting.NewWaitRemind);//提示音播放方式
                obj.Add("NewWaitTip", (JToken)Config.UserSetting.NewWaitTip);
                obj.Add("NewWaitSound", (JToken)Config.UserSetting.NewWaitSound);
                obj.Add("NewWaitSoundFile", (JToken)Config.GetSoundFile(RemindKind.NewWait));
                obj.Add("NewWaitPop", (JToken)Config.UserSetting.NewWaitPop);
                obj.Add("ChatListStyle", (JToken)Settings.Default.ChatListStyle); //会话列表样式
                obj.Add("ChatListAutoClear", (JToken)Settings.Default.ChatListAutoClear);//会话列表编辑框自动清空
                obj.Add("ChatListTimeout", (JToken)Settings.Default.ChatListTimeout);
                obj.Add("ChatListKeep", (JToken)Settings.Default.ChatListKeep);//会话列表编辑框定时保存
                obj.Add("LoadChatList", (JToken)Settings.Default.LoadChatList);//开机启动时初始化会话列表个数
                obj.Add("ChatListOrder", (JToken)Settings.Default.ChatListOrder);//聊天列表一行展示数量
                obj.Add("TurnoffWaiting", (JToken)Config.UserSetting.TurnoffWaiting);
                obj.Add("WaitingRemindEnabled", (JToken)Config.UserSetting.WaitingRemindEnabled);
                obj.Add("WaitingRemindTimeout", (JToken)Config.UserSetting.WaitingRemindTimeout);
                obj.Add("UseProxy", (JToken)Settings.Default.UseProxy);//代理方式
                obj.Add("ProxyAddress", (JToken)Settings.Default.ProxyAddress);//代理设置：地址
                obj.Add("ProxyPort", (JToken)Settings.Default.ProxyPort);//代理设置：端口
                obj.Add("ProxyUsername", (JToken)Settings.Default.ProxyUsername);//代理设置：用户名
                obj.Add("ProxyPassword", (JToken)Settings.Default.ProxyPassword);//代理设置：密码
                obj.Add("ProxyDomain", (JToken)Settings.Default.ProxyDomain);//代理设置：域名
                obj.Add("MiYunBind", (JToken)Config.MiYunBind);
                obj.Add("WeChatSyncChatlist", (JToken)Config.UserSetting.WeChatSyncChatlist);//是否同步微信会话列表
                obj.Add("WeChatShieldGroupMsg", (JToken)Config.UserSetting.WeChatShieldGroupMsg);//屏蔽群消息
                obj.Add("WeChatShieldBrandMsg", (JToken)Config.UserSetting.WeChatShieldBrandMsg);//不接受 群发助手/服务号 的消息
                obj.Add("WeChatNetCompatible", (JToken)Config.UserSetting.WeChatNetCompatible);
                obj.Add("WeChatAutoAcceptFriend", (JToken)Config.UserSetting.WeChatAutoAcceptFriend);
                obj.Add("DisplayInputState", (JToken)Settings.Default.DisplayInputState);//是否显示输入状态
                obj.Add("AutoSynchHistory", (JToken)Settings.Default.AutoSynchHistory);//自动同步聊天记录

                // The object is serialized without formatting and inlined as the JavaScript object
                // literal argument.
                this.ExecuteJavascript("Settings.SettingsLoaded(" + JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None) + ");");
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetSettings Exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// 窗口打开事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FormPersonalSetting_Load(object sender, EventArgs e)
        {
            // The developer-tools item is added to the system menu only when
            // AppGlobal.DevToolsEnabled returns true; WndProc reacts to its command.
            if (AppGlobal.DevToolsEnabled())
            {
                SystemMenuHelper.AppendDevToolsMenu(this);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so the message gets its default processing before
            // developer tools are opened.
            base.WndProc(ref m);

            // WParam is compared with the command id that SystemMenuHelper assigned, so only that
            // menu item opens developer tools.
            if (m.Msg == SystemMenuHelper.SysCommandMessage
                && (int)m.WParam == SystemMenuHelper.DevToolsCommandId)
            {
                this.Chromium.ShowDevTools(null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose, not on a finalizer pass, while
            // base.Dispose runs in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        #region IE Code
        /// <summary>
        /// Designer setup: a 676 by 490 client area centered on screen, font-based scaling, and the
        /// Load hookup that adds the developer-tools menu item. The form's Name is
        /// FormPersonalSetting, which matters to any lookup by Name through Application.OpenForms,
        /// as done above for frmMain.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FormPersonalSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(676, 490);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "FormPersonalSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "设置";
            this.Load += new System.EventHandler(this.FormPersonalSetting_Load);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
