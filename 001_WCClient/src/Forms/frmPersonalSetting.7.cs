/*
 * Hosts an HTML settings page inside a Chromium-based form and connects it to the application's
 * stored preferences. When the page finishes loading, the current values from Settings.Default and
 * Config are sent to the page's window.initState as one JSON object. The page sends changes back
 * through global JavaScript functions registered in the Load handler. Each function receives a
 * JSON string as its first argument, stores the values, and replies by calling window.showTip or
 * window.showError, or Update_Options for sound files. Several handlers do their storage work on a
 * background delegate and then return to the UI thread with Control.BeginInvoke before touching
 * the page or other forms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using System.IO;
using WCClient.Code;
using WCClient.Code.Common;
using Chromium;
using WCClient.Properties;
using Newtonsoft.Json;

namespace WCClient.Forms
{
    /// <summary>
    /// Settings window. Unlike a designer-generated form, its UI is the loaded HTML page rather
    /// than WinForms controls.
    /// </summary>
    public class frmPersonalSetting : Net.HtmlUI.Formium
    {
        /// <summary>
        /// Container for designer components; it is released in Dispose and otherwise unused here.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region 窗体初始化
        public frmPersonalSetting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the Chromium developer tools when a WM_KEYDOWN message arrives whose key code in
        /// WParam is 0x48. The base handler runs first, so the key still gets normal processing.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // Both the message type and the key code must match; any other message returns here
            // after base processing.
            if ((m.WParam).ToInt32() != 0x48 || m.Msg != (int)Win32.WM.WM_KEYDOWN)
            {
                return;
            }
            Chromium.ShowDevTools();
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released on the explicit-dispose path; base.Dispose is
            // called on both paths.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            //加载逻辑
            this.Load += new System.EventHandler(this.frmRemind_Load);

            this.Text = "设置";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(676,490);
            this.Icon = WCClient.Properties.Resources.JaltaZo;                     
            this.Margin = new Padding(2, 2, 2, 2);
            this.Name = "frmPersonalSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Wired to the form's Load event in InitializeComponent. It navigates to the settings page
        /// and registers every native callback the page can invoke.
        /// </summary>
        private void frmRemind_Load(object sender, EventArgs e)
        {
            // Dev tools can also open automatically on load when the global flag allows it,
            // independent of the key shortcut in WndProc.
            if (AppGlobal.DevToolsEnabled())
            {
                Chromium.ShowDevTools();
            }                       
            // The page path is resolved from the process's current working directory, not the
            // executable's folder, so starting the app from another directory changes which file
            // loads.
            this.LoadUrl(System.IO.Directory.GetCurrentDirectory() + @"/settings/personalSettings.html");         
            
            // Initial state is pushed only after the page reports load end, because
            // window.initState must already be defined by the page script.
            this.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;

            // Each AddFunction name becomes a function on the page's global object; the HTML page
            // must call exactly these names for the handlers below to run.
            JSFunction js_update_setting = Chromium.GlobalObject.AddFunction("update_setting"); // 定义窗体回调函数
            js_update_setting.Execute += update_setting;

            JSFunction js_save_setting = Chromium.GlobalObject.AddFunction("save_setting"); // 定义窗体回调函数
            js_save_setting.Execute += save_setting;

            JSFunction js_save_action = Chromium.GlobalObject.AddFunction("save_action"); // 定义窗体回调函数
            js_save_action.Execute += save_action;

            JSFunction js_save_proxy = Chromium.GlobalObject.AddFunction("save_proxy"); // 定义窗体回调函数
            js_save_proxy.Execute += save_proxy;

            JSFunction js_show_dev_tools = Chromium.GlobalObject.AddFunction("show_dev_tools"); // 定义窗体回调函数
            js_show_dev_tools.Execute += show_dev_tools;

            JSFunction js_open_files = Chromium.GlobalObject.AddFunction("open_file_system"); // 定义窗体回调函数
            js_open_files.Execute += open_file_system;

            JSFunction js_play = Chromium.GlobalObject.AddFunction("play_sound"); //  播放选择文件
            js_play.Execute += play_sound;

            this.RequestHandler.OnBeforeResourceLoad += RequestHandler_OnBeforeResourceLoad;

            // Answers every drag-enter with true; under CEF's drag handler contract, a true return
            // cancels the drag, so items dropped on the page are not taken in.
            this.DragHandler.OnDragEnter += (a, args) => args.SetReturnValue(true);
        }

        #endregion

        /// <summary>
        /// 页面加载完成后初始化设置状态
        /// </summary>
        /// <param name="a"></param>
        /// <param name="e"></param>
        private void LoadHandler_OnLoadEnd(object a, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Builds one flat object whose key names are the contract with window.initState on
                // the page. JObject.Add throws on a duplicate key, so adding a key that already
                // exists would abort the whole initialisation into the catch.
                JObject settingState = new JObject();
                settingState.Add("Language", Settings.Default.Language);
                // Permission and hotkey values are converted to strings through helpers rather
                // than sent raw, so the page receives display-ready text for these two fields.
                settingState.Add("AccountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                settingState.Add("TelsaRenBind", Config.TelsaRenBind);
                settingState.Add("NewMsgSound", Config.UserSetting.NewMsgSound);
                settingState.Add("NewVisitorSound", Config.UserSetting.NewVisitorSound);
                settingState.Add("NewChatSound", Config.UserSetting.NewChatSound);
                settingState.Add("NewWaitSound", Config.UserSetting.NewWaitSound);
                settingState.Add("NewMsgSoundFile", Config.GetSoundFile(RemindKind.NewMsg));
                settingState.Add("NewVisitorSoundFile", Config.GetSoundFile(RemindKind.NewVisitor));
                settingState.Add("NewChatSoundFile", Config.GetSoundFile(RemindKind.NewChat));
                settingState.Add("NewWaitSoundFile", Config.GetSoundFile(RemindKind.NewWait));
                settingState.Add("NewMsgRemind", Config.UserSetting.NewMsgRemind);
                settingState.Add("NewVisitorRemind", Config.UserSetting.NewVisitorRemind);
                settingState.Add("NewChatRemind", Config.UserSetting.NewChatRemind);
                settingState.Add("NewWaitRemind", Config.UserSetting.NewWaitRemind);
                settingState.Add("NewMsgPop", Config.UserSetting.NewMsgPop);
                settingState.Add("NewVisitorPop", Config.UserSetting.NewVisitorPop);
                settingState.Add("NewChatPop", Config.UserSetting.NewChatPop);
                settingState.Add("NewWaitPop", Config.UserSetting.NewWaitPop);
                settingState.Add("NewMsgTip", Config.UserSetting.NewMsgTip);
                settingState.Add("NewVisitorTip", Config.UserSetting.NewVisitorTip);
                settingState.Add("NewChatTip", Config.UserSetting.NewChatTip);
                settingState.Add("NewWaitTip", Config.UserSetting.NewWaitTip);
                settingState.Add("MainTopMost", Config.UserSetting.MainTopMost);
                settingState.Add("ScreenShortCut", CheckData.HotKeyString(Config.UserSetting.ScreenShortCut));
                settingState.Add("SendShortCut", Config.UserSetting.SendShortCut);
                settingState.Add("ShowMainShortCut", Config.UserSetting.ShowMainShortCut);

                settingState.Add("TranslateOMsg", Config.UserSetting.TranslateOMsg);
                settingState.Add("TranslateOLng", Config.UserSetting.TranslateOLng);
                settingState.Add("TranslateVMsg", Config.UserSetting.TranslateVMsg);
                settingState.Add("TranslateVLng", Config.UserSetting.TranslateVLng);
                settingState.Add("DefaultTranslateLng", Config.UserSetting.DefaultTranslateLng);
                settingState.Add("FastReplyInitState", Config.UserSetting.FastReplyInitState);
                settingState.Add("FastReplyDbClickSend", Config.UserSetting.FastReplyDbClickSend);
                settingState.Add("FastReplyQuoteWay", Config.UserSetting.FastReplyQuoteWay);
                settingState.Add("AutoLogin", Config.UserSetting.AutoLogin);
                settingState.Add("AutoRun", Config.UserSetting.AutoRun);
                settingState.Add("WaitingRemindEnabled", Config.UserSetting.WaitingRemindEnabled);
                settingState.Add("WaitingRemindTimeout", Config.UserSetting.WaitingRemindTimeout);
                settingState.Add("TurnoffWaiting", Config.UserSetting.TurnoffWaiting);
                settingState.Add("UnreadMsgTip", Config.UserSetting.UnreadMsgTip);
                settingState.Add("WeChatSyncChatlist", Config.UserSetting.WeChatSyncChatlist);
                settingState.Add("WeChatNetCompatible", Config.UserSetting.WeChatNetCompatible);
                settingState.Add("WeChatAutoAcceptFriend", Config.UserSetting.WeChatAutoAcceptFriend);
                settingState.Add("WeChatShieldGroupMsg", Config.UserSetting.WeChatShieldGroupMsg);
                settingState.Add("WeChatShieldBrandMsg", Config.UserSetting.WeChatShieldBrandMsg);
                settingState.Add("LoadChatList", Settings.Default.LoadChatList);
                settingState.Add("ChatListStyle", Settings.Default.ChatListStyle);
                settingState.Add("ChatListAutoClear",  Settings.Default.ChatListAutoClear);
                settingState.Add("ChatListTimeout", Settings.Default.ChatListTimeout);
                settingState.Add("ChatListKeep", Settings.Default.ChatListKeep);
                settingState.Add("ChatListOrder", Settings.Default.ChatListOrder);
                settingState.Add("UseProxy", Settings.Default.UseProxy);
                settingState.Add("ProxyAddress", Settings.Default.ProxyAddress);
                settingState.Add("ProxyPort", Settings.Default.ProxyPort);
                settingState.Add("ProxyUsername", Settings.Default.ProxyUsername);
                settingState.Add("ProxyPassword", Settings.Default.ProxyPassword);
                settingState.Add("ProxyDomain", Settings.Default.ProxyDomain);
                settingState.Add("DisplayInputState", Settings.Default.DisplayInputState);
                settingState.Add("AutoSynchHistory", Settings.Default.AutoSynchHistory);

                // Formatting.None produces single-line JSON that is embedded directly as the
                // call's argument, for example window.initState({"Language":...}).
                this.ExecuteJavascript("window.initState(" + settingState.ToString(Newtonsoft.Json.Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                // Any failure, including a missing config value, is only logged; the page is then
                // left without its initial state.
                LogHelper.Log("初始化设置错误：" + ex.ToString());
            }
        }

        /// <summary>
        /// 显示保存成功提示
        /// </summary>
        private void ShowSavedTip()
        {
            this.ExecuteJavascript("window.showTip('设置已保存');");
        }

        /// <summary>
        /// 显示保存成功提示并通知设置已更新
        /// </summary>
        private void ShowSavedTipAndNotify()
        {
            this.ExecuteJavascript("window.showTip('设置已保存');");
            // The null sender and args raise the application-wide settings-changed notification,
            // so other windows reload what was stored.
            AppGlobal.SettingUpdate(null, null);
        }

        /// <summary>
        /// 更新单个参数
        /// </summary>
        /// <param name="a"></param>
        /// <param name="e"></param>
        private void update_setting(object a, CfrV8HandlerExecuteEventArgs e)
        {
            // Runs synchronously on the callback thread, unlike the save_* handlers. It writes one
            // property through CheckData and then persists Settings.Default.
            try
            {
                // Expects a JSON object {paramname, value}. A missing paramname makes ToString
                // throw, which is caught and logged.
                JObject paramlist = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (paramlist == null)
                {
                    return;
                }

                string paramname = paramlist["paramname"].ToString();
                object value = paramlist["value"];

                // ChatListTimeout is clamped before storing. Values above 2880 are replaced with
                // 720, not with 2880. Example: 3000 becomes 720, 2880 stays 2880, and 100 stays
                // 100. The clamped value replaces value so the generic update below stores the
                // same number.
                if (string.Compare(paramname, "ChatListTimeout") == 0)
                {
                    int timeout = CheckData.Check_Int(value);
                    timeout = timeout > 2880 ? 720 : timeout;
                    Settings.Default.ChatListTimeout = timeout;
                    value = timeout;
                }

                CheckData.UpdatePropertyValue(paramname, value);
                // Save persists Settings.Default; UpdatePropertyValue on its own is not followed
                // by a save inside this method.
                Settings.Default.Save();

                ShowSavedTip();
            }
            catch (Exception ex)
            {
                LogHelper.Log("更新设置错误：" + ex.ToString());
            }
        }

        /// <summary>
        /// 保存单项设置
        /// </summary>
        /// <param name="a"></param>
        /// <param name="e"></param>
        private void save_setting(object a, CfrV8HandlerExecuteEventArgs e)
        {
            // Stores one setting through Config.UpdateSetting on a background delegate. It then
            // updates the page and the other windows on the UI thread.
            try
            {
                JObject paramlist = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (paramlist == null)
                {
                    return;
                }

                // Delegate.BeginInvoke with null callback and state runs the body asynchronously,
                // so the JS callback returns at once; errors inside are caught by the inner try,
                // not the outer one.
                new System.Action(() =>
                {
                    try
                    {
                        string paramname = paramlist["paramname"].ToString();
                        string value = paramlist["value"].ToString();

                        // A screenshot hotkey arrives as text. If CheckData can parse it, it is
                        // stored as "modifiers,key", for example "2,65". If it cannot be parsed,
                        // the original string is stored unchanged. An empty value skips parsing.
                        if (string.Compare(paramname, "ScreenShortCut") == 0 && !string.IsNullOrEmpty(value))
                        {
                            int modifiers = 0;
                            int key = 0;
                            if (CheckData.Check_ShortCut(value, ref modifiers, ref key))
                            {
                                value = modifiers + "," + key;
                            }
                        }

                        Config.UpdateSetting(paramname, value);

                        // The form may have been closed while the background work ran; without a
                        // live handle, BeginInvoke would throw, so the UI step is skipped.
                        if (!this.IsHandleCreated || this.IsDisposed)
                        {
                            return;
                        }

                        // Control.BeginInvoke queues the UI work on the form's thread, where page
                        // scripts and other forms may be touched.
                        this.BeginInvoke(new System.Action(() =>
                        {
                            ShowSavedTip();

                            // After a hotkey change, every open form named frmMain is told to
                            // re-register its screenshot hotkey through
                            // HotKeyScreenShot_Reg(false).
                            if (string.Compare(paramname, "ScreenShortCut") == 0)
                            {
                                for (int i = 0; i < Application.OpenForms.Count; i++)
                                {
                                    if (Application.OpenForms[i].Name == "frmMain")
                                    {
                                        (Application.OpenForms[i] as frmMain).HotKeyScreenShot_Reg(false);
                                    }
                                }
                            }

                            AppGlobal.SettingUpdate(null, null);
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("保存设置错误：" + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("保存设置错误：" + ex.ToString());
            }
        }

        /// <summary>
        /// 保存参数
        /// </summary>
        /// <param name="a"></param>
        /// <param name="e"></param>
        private void save_action(object a, CfrV8HandlerExecuteEventArgs e)
        {
            // Saves a batch of settings in one Config.UpdateSettings call. The page sends a JSON
            // array of {paramname, value} objects.
            try
            {
                JArray paramlist = JsonConvert.DeserializeObject<JArray>(e.Arguments[0].ToString());

                if (paramlist == null)
                {
                    return;
                }

                new System.Action(() =>
                {
                    try
                    {
                        Dictionary<string, object> param = new Dictionary<string, object>();

                        // Each array element is cast to JObject; a non-object element throws.
                        // Dictionary.Add also throws on a repeated paramname. In either case the
                        // exception is logged and nothing in the batch is stored.
                        foreach (JObject eachparam in paramlist)
                        {
                            param.Add(eachparam["paramname"].ToString(), eachparam["value"]);
                        }

                        Config.UpdateSettings(param);   // 一次性存储参数

                        if (!this.IsHandleCreated || this.IsDisposed)
                        {
                            return;
                        }

                        // The batch path uses ShowSavedTipAndNotify, so it raises the global
                        // settings-changed notification as well as showing the tip.
                        this.BeginInvoke(new System.Action(ShowSavedTipAndNotify));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("窗体单选错误：" + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("窗体单选错误：" + ex.ToString());
            }

        }

        /// <summary>
        /// 保存代理设置
        /// </summary>
        /// <param name="a"></param>
        /// <param name="e"></param>
        private void save_proxy(object a, CfrV8HandlerExecuteEventArgs e)
        {
            // Writes proxy fields from one JSON object into Settings.Default on a background
            // delegate, then shows the saved tip on the UI thread.
            try
            {
                JObject paramlist = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (paramlist == null)
                {
                    return;
                }

                new System.Action(() =>
                {
                    try
                    {
                        // CheckData converts each token to int or string; ProxyDomain is not among
                        // the fields written here.
                        Settings.Default.UseProxy = CheckData.Check_Int(paramlist["UseProxy"]);
                        Settings.Default.ProxyAddress = CheckData.Check_String(paramlist["ProxyAddress"]);
                        Settings.Default.ProxyPort = CheckData.Check_Int(paramlist["ProxyPort"]);
                        Settings.Default.ProxyUsername = CheckData.Check_String(paramlist["ProxyUsername"]);
                        Settings.Default.ProxyPassword = CheckData.Check_String(paramlist["ProxyPassword"]);
                        // One Save call persists all five proxy values together after they are
                        // assigned.
                        Settings.Default.Save();

                        if (!this.IsHandleCreated || this.IsDisposed)
                        {
                            return;
                        }

                        this.BeginInvoke(new System.Action(ShowSavedTip));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("窗体单选错误：" + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("窗体单选错误：" + ex.ToString());
            }
        }

        /// <summary>
        /// 打开开发者工具
        /// </summary>
        /// <param name="a"></param>
        /// <param name="e"></param>
        private void show_dev_tools(object a, CfrV8HandlerExecuteEventArgs e)
        {
            // Page-side entry point to the same developer tools that WndProc and the Load handler
            // can open.
            ShowDevTools();
        }

        /// <summary>
        /// 打开文件对话框
        /// </summary>
        /// <param name="a"></param>
        /// <param name="e"></param>
        private void open_file_system(object a, CfrV8HandlerExecuteEventArgs e)
        {
            // Lets the user pick a sound file for one reminder kind. The file is size-checked and
            // copied into the custom sound folder, the new path is stored, and the page is told
            // about it. It runs on the callback thread because it shows a modal dialog.
            try
            {
                JObject paramlist = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (paramlist == null)
                {
                    return;
                }

                // kind selects the reminder: 0 chat, 1 message, 2 visitor, 3 wait. Any other
                // number falls back to chat in both switches below.
                int num = CheckData.Check_Int(paramlist[("kind")]);

                OpenFileDialog oDialog = new OpenFileDialog();      //创建一个文件打开对话框
                oDialog.Filter = "wav声音文件|*.wav|mp3声音文件|*.mp3|所有文件（*.*）|*.*";

                // Cancelling the dialog returns without changing anything.
                if (oDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string file = oDialog.FileName;

                FileInfo soundFile = new FileInfo(file);
                // Files larger than Config.Sound_Size_Max are rejected before copying, and the
                // page shows an error.
                if (soundFile.Length > Config.Sound_Size_Max)
                {
                    this.ExecuteJavascript("window.showError('声音文件过大');");
                    return;
                }

                string soundName;
                switch (num)
                {
                    case 0:
                        soundName = "NewChat";
                        break;
                    case 1:
                        soundName = "NewMsg";
                        break;
                    case 2:
                        soundName = "NewVisitor";
                        break;
                    case 3:
                        soundName = "NewWait";
                        break;
                    default:
                        soundName = "NewChat";
                        break;
                }

                // The copy is always named <kind>.wav in CustomSoundDir, whatever the extension of
                // the chosen file, so one file per reminder kind exists there.
                string destinationFile = System.IO.Path.Combine(Config.CustomSoundDir, soundName + ".wav");

                // overwrite: true replaces the previous custom sound for the same kind.
                File.Copy(file, destinationFile, true);

                JObject ret = new JObject();
                ret.Add("kind", num);
                ret.Add("choosefile", destinationFile);

                // Mirrors the soundName switch; the two must stay in step so the stored setting
                // points at the file just copied.
                string settingName;
                switch (num)
                {
                    case 0:
                        settingName = "NewChatSoundFile";
                        break;
                    case 1:
                        settingName = "NewMsgSoundFile";
                        break;
                    case 2:
                        settingName = "NewVisitorSoundFile";
                        break;
                    case 3:
                        settingName = "NewWaitSoundFile";
                        break;
                    default:
                        settingName = "NewChatSoundFile";
                        break;
                }

                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add(settingName, destinationFile);

                Config.UpdateSettings(param);

                // Update_Options receives {kind, choosefile} so the page can show the new path for
                // the matching reminder.
                this.ExecuteJavascript("Update_Options(" + ret.ToString(Newtonsoft.Json.Formatting.None) + ")"); 
            }
            catch (Exception ex)
            {
                LogHelper.Log("打开文件错误：" + ex.ToString());
            }

        }
        /// <summary>
        /// 播放选择文件
        /// </summary>
        /// <param name="a"></param>
        /// <param name="e"></param>
        private void play_sound(object a, CfrV8HandlerExecuteEventArgs e)
        {
            // Plays the sound currently configured for a reminder kind so the user can preview it.
            try
            {
                JObject paramlist = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (paramlist == null)
                {
                    return;
                }

                // The page's kind number is cast directly to RemindKind, so it relies on that
                // enum's numeric values, not on the 0 to 3 mapping used in open_file_system.
                int num = CheckData.Check_Int(paramlist[("kind")]);

                string sound = Config.GetSoundFile((RemindKind)num);

                // A missing file is skipped silently rather than reported to the page.
                if (File.Exists(sound))
                {
                    SoundPlayer.PlaySoundFile(sound);
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log("播放声音错误：" + ex.ToString());
            }

        }

        /// <summary>
        /// 本地语音资源装载
        /// </summary>
        /// <param name="a"></param>
        /// <param name="e"></param>
        private void RequestHandler_OnBeforeResourceLoad(object a, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                bool ismedia = (e.Request.Url).StartsWith("http://media/");
                // Already-registered URLs are not looked up again, which also avoids a
                // duplicate-key exception from WebResources.Add.
                if (ismedia && !Chromium.WebResources.ContainsKey(e.Request.Url))
                {
                    string file = System.IO.Path.Combine(Config.CacheVoiceDir, e.Request.Url.Replace("http://media/", ""));

                    if (File.Exists(file))
                    {
                        WebResource webResource = Chromium.GetLocalFile(System.IO.Path.Combine(Config.CacheVoiceDir, file));
                        if (webResource != null)
                        {
                            Chromium.WebResources.Add(e.Request.Url, webResource);
                        }
                    }
                }

                // Continue(true) lets every request proceed, whether or not a local resource was
                // registered.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log("装载事件错误：" + ex.ToString());
            }
        }
    }
}
