/*
 * Hosts an HTML settings page inside a Chromium-based form and moves user settings between that
 * page and the stored configuration. Most page callbacks pass a JSON string as their first
 * argument, which is parsed, written through Config or Properties.Settings.Default, and confirmed
 * by calling a script function back in the page. OnLoadEnd goes the other way and pushes a
 * snapshot of the current settings to the page once loading ends. The batch, proxy and shortcut
 * saves run on a background delegate and return to the UI thread through the form's BeginInvoke.
 * Sound choices are copied into a custom sound folder under fixed names that depend on a numeric
 * type.
 */
using Chromium;
using WCClient.Code;
using WCClient.Code.Common;
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace WCClient.Forms
{
    /// <summary>
    /// Settings window whose page script calls the handlers below; dev tools can be opened from a
    /// system-menu entry added at load.
    /// </summary>
    public class frmPersonalSetting : Formium
    {
        /// <summary>
        /// Designer container, disposed in Dispose when not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region 保存单项设置
        /// <summary>
        /// Saves one setting from a JSON object with paramname and paramvalue, on the calling
        /// thread, and then shows the save tip.
        /// </summary>
        private void OnSaveSetting(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject js = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                // A JSON literal null deserializes to a null JObject, and the method then returns
                // without saving anything.
                if (js == null) return;
                // A missing paramname makes ToString throw on null, and the outer catch logs it,
                // so nothing is saved.
                string key = js["paramname"].ToString();
                object value = js["paramvalue"];
                if (string.Compare(key, "ChatListTimeout") == 0)
                {
                    int v = CheckData.Check_Int(value);
                    // Values above 2880 are replaced by 720 instead of being capped at 2880: 3000
                    // becomes 720, while 2880 and anything below it are kept as they are.
                    int cur_interval = v > 2880 ? 720 : v;
                    Properties.Settings.Default.ChatListTimeout = cur_interval;
                    // Reassigning value makes UpdatePropertyValue receive the adjusted number
                    // rather than the page's original input.
                    value = cur_interval;
                }
                CheckData.UpdatePropertyValue(key, value);
                // Persists Properties.Settings.Default, including the ChatListTimeout assigned
                // above, before the tip is shown.
                Properties.Settings.Default.Save();
                ShowSaveTip();
            }
            catch (Exception ex) { LogHelper.Log("WinPersonalForm Subscribe error" + ex.ToString()); }
        }
        #endregion

        #region 批量保存设置
        /// <summary>
        /// Saves several settings from a JSON array of {paramname, paramvalue} objects. The array
        /// is parsed here, while building the dictionary and saving run asynchronously through the
        /// delegate's BeginInvoke.
        /// </summary>
        private void OnSaveSettings(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JArray paramlist = JsonConvert.DeserializeObject<JArray>(e.Arguments[0].ToString());
                if (paramlist == null) return;
                new Action(() =>
                {
                    try
                    {
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        // An array element that is not an object throws an InvalidCastException
                        // here, and the inner catch drops the whole batch without showing a tip.
                        foreach (JObject obj in paramlist)
                        {
                            // Dictionary.Add throws on a repeated paramname, so a batch with
                            // duplicate names is logged and nothing from it is saved.
                            dic.Add(obj["paramname"].ToString(), obj["paramvalue"]);
                        }

                        Config.UpdateSettings(dic);//更新更改参数配置到配置文件

                        // The form may have closed while the background work ran, and BeginInvoke
                        // needs a live window handle, so the tip is marshalled only when the form
                        // still exists.
                        if (this.IsHandleCreated && !this.IsDisposed)
                            this.BeginInvoke(new Action(ShowSaveTipAndUpdate));
                    }
                    catch (Exception ex) { LogHelper.Log("WinPersonalForm menu_resources_download_Click:" + ex.ToString()); }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) { LogHelper.Log("WinPersonalForm menu_resources_download_Click:" + ex.ToString()); }
        }
        #endregion

        #region 加载设置

        /// <summary>
        /// Sends the current settings to the page after it finishes loading. Key names are the ones
        /// the page script reads, and several differ from their source property names, such as
        /// New_Chat_Remind for NewChatRemind.
        /// </summary>
        private void OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                //获取设置参数 reset 
                JObject json = new JObject();

                json.Add("AccountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                json.Add("AutoRun", Config.UserSetting.AutoRun);
                json.Add("AutoLogin", Config.UserSetting.AutoLogin);
                json.Add("MainTopMost", Config.UserSetting.MainTopMost);//主窗体默认置顶
                json.Add("FastReplyQuoteWay", Config.UserSetting.FastReplyQuoteWay);//快速回复引语输出样式
                json.Add("FastReplyInitState", Config.UserSetting.FastReplyInitState);
                json.Add("FastReplyDbClickSend", Config.UserSetting.FastReplyDbClickSend);
                json.Add("ShowMainShortCut", Config.UserSetting.ShowMainShortCut);//主窗体快捷方式
                // The stored "modifiers,key" text written by OnSaveShortCut is turned back into
                // display text here, so the two formats must stay in step.
                json.Add("ScreenShortCut", CheckData.HotKeyString(Config.UserSetting.ScreenShortCut));
                json.Add("SendShortCut", Config.UserSetting.SendShortCut);//向微聊会话发送留言快捷键
                json.Add("DefaultTranslateLng", Config.UserSetting.DefaultTranslateLng);
                json.Add("TranslateVMsg", Config.UserSetting.TranslateVMsg);//是否启用访客消息翻译
                json.Add("TranslateVLng", Config.UserSetting.TranslateVLng);//API翻译来宾语言代码
                json.Add("TranslateOMsg", Config.UserSetting.TranslateOMsg);//是否启用客服消息翻译
                json.Add("TranslateOLng", Config.UserSetting.TranslateOLng);//API翻译客户语言代码
                json.Add("Language", Properties.Settings.Default.Language);

                json.Add("New_Chat_Remind", Config.UserSetting.NewChatRemind);
                json.Add("New_Chat_Tip", Config.UserSetting.NewChatTip);
                json.Add("New_Chat_Sound", Config.UserSetting.NewChatSound);//微聊新消息声音
                // Uses the same RemindKind lookup as OnPlaySound, so the path shown on the page is
                // the file that a preview plays.
                json.Add("Sound_File_New_Chat", Config.GetSoundFile(RemindKind.NewChat));
                json.Add("New_Chat_Pop", Config.UserSetting.NewChatPop);//微聊新消息弹窗
                json.Add("New_Msg_Remind", Config.UserSetting.NewMsgRemind);
                json.Add("New_Msg_Tip", Config.UserSetting.NewMsgTip);
                json.Add("New_Msg_Sound", Config.UserSetting.NewMsgSound);//新消息提示声音
                json.Add("Sound_File_New_Msg", Config.GetSoundFile(RemindKind.NewMsg));
                json.Add("New_Msg_Pop", Config.UserSetting.NewMsgPop);//现有会话窗口新消息弹层推送
                json.Add("UnreadMsgTip", Config.UserSetting.UnreadMsgTip);//提醒列表角标消息数
                json.Add("New_Visitor_Remind", Config.UserSetting.NewVisitorRemind);
                json.Add("New_Visitor_Tip", Config.UserSetting.NewVisitorTip);
                json.Add("New_Visitor_Sound", Config.UserSetting.NewVisitorSound);
                json.Add("Sound_File_New_Visitor", Config.GetSoundFile(RemindKind.NewVisitor));
                json.Add("New_Visitor_Pop", Config.UserSetting.NewVisitorPop);
                json.Add("New_Wait_Remind", Config.UserSetting.NewWaitRemind);
                json.Add("New_Wait_Tip", Config.UserSetting.NewWaitTip);
                json.Add("New_Wait_Sound", Config.UserSetting.NewWaitSound);
                json.Add("Sound_File_New_Wait", Config.GetSoundFile(RemindKind.NewWait));
                json.Add("New_Wait_Pop", Config.UserSetting.NewWaitPop);

                json.Add("ChatListStyle", Properties.Settings.Default.ChatListStyle);
                json.Add("ChatListAutoClear", Properties.Settings.Default.ChatListAutoClear);
                json.Add("ChatListTimeout", Properties.Settings.Default.ChatListTimeout);
                json.Add("ChatListKeep", Properties.Settings.Default.ChatListKeep);
                json.Add("LoadChatList", Properties.Settings.Default.LoadChatList);
                json.Add("ChatListOrder", Properties.Settings.Default.ChatListOrder);
                json.Add("TurnoffWaiting", Config.UserSetting.TurnoffWaiting);//启动微聊时，关闭全部历史等待
                json.Add("WaitingRemindEnabled", Config.UserSetting.WaitingRemindEnabled);//开启等待提醒
                json.Add("WaitingRemindTimeout", Config.UserSetting.WaitingRemindTimeout);//历史会话等待超时提醒(秒)

                // The proxy values come from Properties.Settings.Default, the same store that
                // OnSaveProxy writes.
                json.Add("UseProxy", Properties.Settings.Default.UseProxy);//网络代理 启用
                json.Add("ProxyAddress", Properties.Settings.Default.ProxyAddress);
                json.Add("ProxyPort", Properties.Settings.Default.ProxyPort);//端口
                json.Add("ProxyUsername", Properties.Settings.Default.ProxyUsername);
                json.Add("ProxyPassword", Properties.Settings.Default.ProxyPassword);
                json.Add("ProxyDomain", Properties.Settings.Default.ProxyDomain);
                json.Add("TelsaRenBind", Config.TelsaRenBind);

                json.Add("WeChatSyncChatlist", Config.UserSetting.WeChatSyncChatlist);
                json.Add("WeChatShieldGroupMsg", Config.UserSetting.WeChatShieldGroupMsg);//屏蔽微信群消息提示
                json.Add("WeChatShieldBrandMsg", Config.UserSetting.WeChatShieldBrandMsg);//屏蔽微信生活号类消息提示
                json.Add("WeChatNetCompatible", Config.UserSetting.WeChatNetCompatible);//启用微信兼容
                json.Add("WeChatAutoAcceptFriend", Config.UserSetting.WeChatAutoAcceptFriend);
                json.Add("DisplayInputState", Properties.Settings.Default.DisplayInputState);//微聊显示输入状态
                json.Add("AutoSynchHistory", Properties.Settings.Default.AutoSynchHistory);//自动同步会话记录到聊天列表

                // All settings reach the page in one call after loading ends, as a single JSON
                // string passed as an escaped string literal.
                this.ExecuteJavascript("load_control_state(" + JsonConvert.SerializeObject(JsonConvert.SerializeObject(json, Formatting.None)) + ");");
            }
            catch (Exception ex) { LogHelper.Log("WinPersonalForm load settings error:" + ex.ToString()); }
        }

        #endregion
        #region 铃声设置-选择文件夹

        /// <summary>
        /// Lets the user pick a custom notification sound. The page's type selects the slot: 1 is
        /// message, 2 is visitor, 3 is wait, and any other value is chat.
        /// </summary>
        private void OnSelectSoundFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject js = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (js == null) return;
                int type = CheckData.Check_Int(js["type"]);

                OpenFileDialog op = new OpenFileDialog();
                op.Filter = SoundResource.SoundFileFilter;
                // The dialog runs modally on the calling thread, and cancelling it leaves every
                // setting unchanged.
                if (op.ShowDialog() != DialogResult.OK) return;

                string file = op.FileName;
                //检测排除超大文件
                FileInfo fi = new FileInfo(file);
                // FileInfo.Length is in bytes. A file over Config.Sound_Size_Max triggers a page
                // alert, and nothing is copied.
                if (fi.Length > Config.Sound_Size_Max)
                {
                    this.ExecuteJavascript("alert_size_error('" + SoundResource.SoundFileTooLarge + "');");
                    return;
                }

                //复制文件到自定义铃声目录
                string fname;
                switch (type)
                {
                    case 1: fname = "New_New_Msg"; break;
                    case 2: fname = "New_New_Visitor"; break;
                    case 3: fname = "New_New_Wait"; break;
                    default: fname = "New_New_Chat"; break;
                }
                // The copy always gets an .mp3 name for its slot. For example, type 2 becomes
                // New_New_Visitor.mp3 in CustomSoundDir, whatever the source file's extension.
                string local = Path.Combine(Config.CustomSoundDir, fname + ".mp3");

                // Overwrite is allowed, so choosing again for the same type replaces the earlier
                // custom sound.
                File.Copy(file, local, true);

                JObject json = new JObject();
                json.Add("type", type);
                json.Add("path", local);

                string key;
                // This switch mirrors the file-name switch above. Both send unknown types to the
                // chat slot, so the saved setting key always matches the copied file.
                switch (type)
                {
                    case 1: key = "Sound_File_New_Msg"; break;
                    case 2: key = "Sound_File_New_Visitor"; break;
                    case 3: key = "Sound_File_New_Wait"; break;
                    default: key = "Sound_File_New_Chat"; break;
                }
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add(key, local);
                Config.UpdateSettings(dic);

                //游览器通知更新铃声状态
                this.ExecuteJavascript("reset_selected_path(" + JsonConvert.SerializeObject(JsonConvert.SerializeObject(json, Formatting.None)) + ");");
            }
            catch (Exception ex) { LogHelper.Log("WinPersonalForm select sound file error:" + ex.ToString()); }
        }

        #endregion
        #region 铃声设置-试听

        /// <summary>
        /// Plays a preview of the sound configured for the page's type, and does nothing when that
        /// file does not exist.
        /// </summary>
        private void OnPlaySound(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject js = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (js == null) return;

                //检测是否存在音频文件
                string file = Config.GetSoundFile((RemindKind)CheckData.Check_Int(js["type"]));
                // The page's number is cast directly to RemindKind, so it is read as that enum's
                // underlying value.
                if (File.Exists(file))
                    //播放音频文件
                    SoundPlayer.PlaySoundFile(file);
            }
            catch (Exception ex) { LogHelper.Log("WinPersonalForm play sound error:" + ex.ToString()); }
        }

        #endregion
        #region 【事件】-Before Resource Load

        /// <summary>
        /// Web页面资源加载请求
        /// </summary>
        private void OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                // Only requests whose URL starts with this prefix are considered for the local
                // cache; every other request continues unchanged.
                bool emoji = e.Request.Url.StartsWith("https://dl.qq.com/");
                if (emoji)
                {
                    // The ContainsKey check keeps later requests for the same URL from reading the
                    // disk again and keeps Add from throwing on a duplicate key.
                    if (!Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        string file = Path.Combine(Config.CacheVoiceDir, e.Request.Url.Replace("https://webchat.7moor.com/wv/qukuai/", ""));
                        if (File.Exists(file))
                        {
                            WebResource br = Chromium.GetLocalFile(Path.Combine(Config.CacheVoiceDir, file));
                            if (br != null)
                            {
                                //添加资源到内存-避免多次读取文件
                                Chromium.WebResources.Add(e.Request.Url, br);
                            }
                        }
                    }
                }

                // Lets the request proceed, whether or not a cached resource was added above.
                e.Callback.Continue(true);
            }
            catch (Exception ex) { LogHelper.Log("WinPersonalForm browser_OnBeforeResourceLoad :" + ex.ToString()); }
        }

        #endregion

        #region 代理设置

        /// <summary>
        /// Stores the proxy fields from a JSON object into Properties.Settings.Default on a
        /// background delegate, saves them, and then shows the tip on the UI thread.
        /// </summary>
        private void OnSaveProxy(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (obj == null) return;
                //异步调用
                new Action(() =>
                {
                    try
                    {
                        Properties.Settings.Default.UseProxy = CheckData.Check_Int(obj["UseProxy"]);
                        Properties.Settings.Default.ProxyAddress = CheckData.Check_String(obj["ProxyAddress"]);
                        Properties.Settings.Default.ProxyPort = CheckData.Check_Int(obj["ProxyPort"]);
                        Properties.Settings.Default.ProxyUsername = CheckData.Check_String(obj["ProxyUsername"]);
                        Properties.Settings.Default.ProxyPassword = CheckData.Check_String(obj["ProxyPassword"]);
                        Properties.Settings.Default.Save();

                        // Same guard as in OnSaveSettings: the tip is sent only while the form's
                        // handle still exists.
                        if (this.IsHandleCreated && !this.IsDisposed)
                            this.BeginInvoke(new Action(ShowSaveTip));
                    }
                    catch (Exception ex) { LogHelper.Log("WinPersonalForm menu_resources_download_Click:" + ex.ToString()); }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) { LogHelper.Log("WinPersonalForm menu_resources_download_Click:" + ex.ToString()); }
        }

        #endregion

        #region 快捷键设置

        /// <summary>
        /// Saves a shortcut setting in the background. For ScreenShortCut, it then re-registers the
        /// screenshot hotkey on the main window from the UI thread.
        /// </summary>
        private void OnSaveShortCut(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (obj == null) return;
                new Action(() =>
                {
                    try
                    {
                        string paramname = obj["paramname"].ToString();
                        string value = obj["paramvalue"].ToString();
                        if (string.Compare(paramname, "ScreenShortCut") == 0)
                        {
                            int modifiers = 0;
                            int key = 0;
                            // Check_ShortCut splits the text into modifier and key codes. For
                            // example, modifiers 3 and key 65 are stored as "3,65". Empty or
                            // unparsed text is stored unchanged.
                            if (!string.IsNullOrEmpty(value) && CheckData.Check_ShortCut(value, ref modifiers, ref key))
                                value = string.Concat(modifiers, ",", key);
                        }
                        Config.UpdateSetting(paramname, value);

                        if (this.IsHandleCreated && !this.IsDisposed)
                        {
                            // Hotkey registration and the tip use the form and the page, so this
                            // block runs on the UI thread rather than on the background delegate.
                            this.BeginInvoke(new Action(() =>
                            {
                                ShowSaveTip();
                                if (string.Compare(paramname, "ScreenShortCut") == 0)
                                {
                                    //重新注册主窗体截屏快捷键
                                    for (int i = 0; i < Application.OpenForms.Count; i++)
                                    {
                                        // Open forms are matched by their Name string, and every
                                        // match is told to register the screenshot hotkey again.
                                        if (Application.OpenForms[i].Name == "frmMain")
                                            (Application.OpenForms[i] as frmMain).HotKeyScreenShot_Reg(false);
                                    }
                                }
                                // Calls AppGlobal.SettingUpdate with null sender and arguments
                                // after every shortcut save, not only after screenshot changes.
                                AppGlobal.SettingUpdate(null, null);
                            }));
                        }
                    }
                    catch (Exception ex) { LogHelper.Log("WinPersonalForm save shortcut error:" + ex.ToString()); }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex) { LogHelper.Log("WinPersonalForm save shortcut error:" + ex.ToString()); }
        }

        #endregion

        #region 开发者工具
        /// <summary>
        /// Ignores its arguments and opens the developer tools.
        /// </summary>
        private void OnShowDevTools(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            ShowDevTools(null);
        }

        private void frmPersonalSetting_Load(object sender, EventArgs e)
        {
            // Adds the dev-tools system-menu entry only when AppGlobal allows it. WndProc handles
            // the command that this entry sends.
            if (AppGlobal.DevToolsEnabled())
                Win32.AppendDevToolsMenu(this);
        }
        #endregion

        #region 【事件】-Window Window Exec JSFunc
        /// <summary>
        /// 窗体执行JS方式
        /// </summary>
        private void ShowSaveTip() => ExecuteJavascript("response_menu_resources_download('" + LangResource.SaveSuccess + "');");
        /// <summary>
        /// Used after a batch save: shows the same tip as ShowSaveTip and also calls
        /// AppGlobal.SettingUpdate.
        /// </summary>
        private void ShowSaveTipAndUpdate()
        {
            ExecuteJavascript("response_menu_resources_download('" + LangResource.SaveSuccess + "');");
            AppGlobal.SettingUpdate(null, null);
        }

        #endregion
        #region 事件-窗体消息
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so normal window behaviour is kept and the dev-tools
            // command only adds to it.
            base.WndProc(ref m);
            if (m.Msg == Win32.WM_SYSCOMMAND && (int)m.WParam == Win32.SC_DEVTOOLS)
                Chromium.ShowDevTools(null);
        }
        #endregion
        #region 窗体-关闭
        /// <summary>
        /// 窗体-回收资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Releases designer components only during explicit disposal, not from the finalizer
            // path.
            if (disposing && (this.components != null))
                this.components.Dispose();

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Designer layout for the form. The only event it wires is Load, which goes to
        /// frmPersonalSetting_Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(676, 490);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "frmPersonalSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PersonalSetting";
            this.Load += new System.EventHandler(this.frmPersonalSetting_Load);
            this.ResumeLayout(false);
        }
    }
}
