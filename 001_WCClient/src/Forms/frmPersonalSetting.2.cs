/*
 * Runs a personal settings page inside an embedded Chromium browser. The page's JavaScript calls
 * the V8 handler methods, each with one JSON string argument; the handler parses it, writes the
 * values to application settings and replies by running a page function such as refreshSetting or
 * setPersonSetting. OnLoadEnd sends the whole current configuration to the page in one
 * InitPersonSetting call. Proxy, shortcut and batch saves run on a background delegate and come
 * back to the UI thread with BeginInvoke only while the form's handle exists and the form is not
 * disposed. Handlers with a try block log their errors and do not rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Properties;

namespace WCClient.Forms
{
    public partial class frmPersonalSetting : Formium
    {
        /// <summary>
        /// Saves one setting. Arguments[0] must be JSON object text with paramname and paramvalue;
        /// if paramname is missing, ToString throws and the error is only logged.
        /// </summary>
        void SaveSetting(object sender, CfrV8HandlerExecuteEventArgs result)
        {
            try
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(result.Arguments[0].ToString());
                if (obj == null)
                    return;
                string paramname = obj["paramname"].ToString();
                object value = obj["paramvalue"];
                if (string.Compare(paramname, "ChatListTimeout") == 0)
                {
                    int timeout = CheckData.Check_Int(value);
                    // ChatListTimeout values above 2880 fall back to 720, not to 2880: 3000
                    // becomes 720, while 2880 stays 2880. value is reassigned so the corrected
                    // number is the one UpdatePropertyValue stores.
                    timeout = timeout > 2880 ? 720 : timeout;
                    Settings.Default.ChatListTimeout = timeout;
                    value = timeout;
                }
                CheckData.UpdatePropertyValue(paramname, value);
                // Persist after the update, then redraw the page from the stored settings so it
                // shows the corrected value rather than what was typed.
                Settings.Default.Save();
                this.ExecuteJavascript("refreshSetting(" + SettingHelper.GetSettingJson() + ");");
            }
            catch (Exception ex)
            {
                LogHelper.Log("SaveSetting error: " + ex.ToString());
            }
        }
        /// <summary>
        /// Lets the user pick a custom sound for one reminder kind: paramkind 1 is message, 2
        /// visit, 3 wait, and any other value is chat. The chosen file is copied into
        /// CustomSoundDir under a fixed name for that kind.
        /// </summary>
        void SetRemindSound(object sender, CfrV8HandlerExecuteEventArgs result)
        {
            try
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(result.Arguments[0].ToString());
                if (obj != null)
                {
                    int kind = CheckData.Check_Int(obj["paramkind"]);
                    string filename;
                    OpenFileDialog openDialog = new OpenFileDialog();
                    openDialog.Filter = LangRes.MusicFilter;
                    // Cancelling the dialog ends the call with nothing changed.
                    if (openDialog.ShowDialog() != DialogResult.OK)
                        return;
                    filename = openDialog.FileName;
                    FileInfo fi = new FileInfo(filename);
                    // Files larger than Config.Sound_Size_Max are refused with a page warning,
                    // before anything is copied.
                    if (fi.Length > Config.Sound_Size_Max)
                    {
                        this.ExecuteJavascript(string.Format("javascript:alertMsg.warn('{0}');", LangRes.LimitSize));
                        return;
                    }
                    // For kind 2 this gives visit.wav in CustomSoundDir; kind 7 gives chat.wav.
                    string copyfile = Path.Combine(Config.CustomSoundDir,
                                                   (kind == 1 ? "msg" :
                                                    kind == 2 ? "visit" :
                                                    kind == 3 ? "wait" :
                                                    "chat") + ".wav");
                    // Overwrite is on, so choosing a new sound for the same kind replaces the
                    // earlier copy.
                    File.Copy(filename, copyfile, true);
                    JObject jsonObj = new JObject();
                    jsonObj.Add("paramkind", kind);
                    jsonObj.Add("SoundFile", copyfile);
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    // The setting key follows the same kind mapping as the file name. The visit
                    // key is NewVisitSound, the same key OnLoadEnd sends to the page.
                    dict.Add(kind == 1 ? "NewMsgSoundFile" :
                             kind == 2 ? "NewVisitSound" :
                             kind == 3 ? "NewWaitSoundFile" :
                             "NewChatSoundFile"
                            , copyfile);
                    Config.UpdateSettings(dict);
                    // The page receives the kind and the copied path so it can show the new file.
                    this.ExecuteJavascript(string.Format("setPersonSetting({0});", JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.None)));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("SetRemindSound error: " + ex.ToString());
            }
        }
        /// <summary>
        /// paramkind is cast straight to RemindKind, so the page's numbers must match that enum's
        /// values. Nothing plays if the resolved sound file does not exist.
        /// </summary>
        void PlayRemindSound(object sender, CfrV8HandlerExecuteEventArgs result)
        {
            try
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(result.Arguments[0].ToString());
                if (obj != null)
                {
                    int _index = CheckData.Check_Int(obj["paramkind"]);
                    string _filename = Config.GetSoundFile((RemindKind)_index);
                    if (File.Exists(_filename))
                        SoundPlayer.PlaySoundFile(_filename);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("PlayRemindSound error: " + ex.ToString());
            }
        }
        /// <summary>
        /// Serves cached voice files from disk. A URL under the cache prefix that is not yet in
        /// WebResources is mapped to a path in CacheVoiceDir by removing the host part of the URL.
        /// If that file exists, it is registered so the browser loads it locally. The ContainsKey
        /// check registers each URL only once.
        /// </summary>
        private void OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                bool loadCacheFile = e.Request.Url.StartsWith("https://i.jaltazo.example/cache/");
                if (loadCacheFile && !this.Chromium.WebResources.ContainsKey(e.Request.Url))
                {
                    string filename = Path.Combine(Config.CacheVoiceDir, e.Request.Url.Replace("https://i.jaltazo.example/", ""));
                    if (File.Exists(filename))
                    {
                        WebResource webResource = this.Chromium.GetLocalFile(Path.Combine(Config.CacheVoiceDir, filename));
                        if (webResource != null)
                            this.Chromium.WebResources.Add(e.Request.Url, webResource);
                    }
                }

                // The request is continued whether or not a local file was registered, so URLs
                // with no cached file still load from the network.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log("OnBeforeResourceLoad error: " + ex.ToString());
            }
        }
        /// <summary>
        /// Reads the five proxy fields through the CheckData converters. The delegate's BeginInvoke
        /// runs the save and Config.SetProxy off the browser callback; obj is captured by the
        /// closure.
        /// </summary>
        void SetProxy(object sender, CfrV8HandlerExecuteEventArgs result)
        {
            try
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(result.Arguments[0].ToString());
                if (obj == null)
                    return;
                new Action(() =>
                {
                    try
                    {
                        Settings.Default.UseProxy = CheckData.Check_Int(obj["UseProxy"]);
                        Settings.Default.ProxyAddress = CheckData.Check_String(obj["ProxyAddress"]);
                        Settings.Default.ProxyPort = CheckData.Check_Int(obj["ProxyPort"]);
                        Settings.Default.ProxyUsername = CheckData.Check_String(obj["ProxyUsername"]);
                        Settings.Default.ProxyPassword = CheckData.Check_String(obj["ProxyPassword"]);
                        Settings.Default.Save();
                        Config.SetProxy();
                        // BeginInvoke needs a created window handle, so the page refresh is
                        // skipped if the form was closed while the background work ran.
                        if (this.IsHandleCreated && !this.IsDisposed)
                            this.BeginInvoke(new Action(this.RefreshSetting));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("frmPersonalSetting error: " + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmPersonalSetting error: " + ex.ToString());
            }
        }
        /// <summary>
        /// Stores one shortcut setting in the background. For ScreenShortCut, the text is parsed
        /// into a modifier and a key and stored as "modifier,key". Other names, empty text and
        /// failed parses are stored as the text sent.
        /// </summary>
        void CheckShortCut(object sender, CfrV8HandlerExecuteEventArgs result)
        {
            try
            {
                JObject jsonObj = JsonConvert.DeserializeObject<JObject>(result.Arguments[0].ToString());
                if (jsonObj == null)
                    return;
                new Action(() =>
                {
                    string strShortcut;
                    int modifier;
                    int key;
                    string paramname;
                    try
                    {
                        paramname = jsonObj["paramname"].ToString();
                        strShortcut = jsonObj["paramvalue"].ToString();

                        if (string.Compare(paramname, "ScreenShortCut") == 0)
                        {
                            modifier = 0;
                            key = 0;
                            if (!string.IsNullOrEmpty(strShortcut) && CheckData.Check_ShortCut(strShortcut, ref modifier, ref key))
                            {
                                // For example, a parsed modifier 2 and key 65 are stored as
                                // "2,65".
                                strShortcut = modifier + "," + key;
                            }
                        }
                        // Config.UpdateSetting runs on the background thread; only the page and
                        // form work below is sent back to the UI thread.
                        Config.UpdateSetting(paramname, strShortcut);
                        if (this.IsHandleCreated && !this.IsDisposed)
                            this.BeginInvoke(new Action(() =>
                            {
                                this.ExecuteJavascript("refreshSetting(" + SettingHelper.GetSettingJson() + ");");
                                // After a screenshot shortcut change, each open form named frmMain
                                // is told to register its screenshot hot key again, so the new
                                // combination takes effect.
                                if (string.Compare(paramname, "ScreenShortCut") == 0)
                                {
                                    for (int i = 0; i < Application.OpenForms.Count; i++)
                                    {
                                        if (Application.OpenForms[i].Name == "frmMain")
                                            (Application.OpenForms[i] as frmMain).HotKeyScreenShot_Reg(false);
                                    }
                                }
                                // Raised after every shortcut save, not only screenshot ones, with
                                // null sender and arguments.
                                AppGlobal.SettingUpdate(null, null);
                            }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("CheckShortCut error: " + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("CheckShortCut error: " + ex.ToString());
            }
        }
        /// <summary>
        /// Opens the developer tools with no parent window handle.
        /// </summary>
        void OpenDevTools(object sender, CfrV8HandlerExecuteEventArgs result)
        {
            this.ShowDevTools((IntPtr?)null);
        }
        /// <summary>
        /// Saves a batch. Arguments[0] must be a JSON array of objects, each with paramname and
        /// paramvalue, and all of them are written in one Config.UpdateSettings call. A repeated
        /// paramname makes Dictionary.Add throw, and an element that is not an object fails the
        /// foreach cast. Either error is logged and nothing from that batch is saved.
        /// </summary>
        void SaveSettings(object sender, CfrV8HandlerExecuteEventArgs result)
        {
            try
            {
                JArray paramlist = JsonConvert.DeserializeObject<JArray>(result.Arguments[0].ToString());
                if (paramlist == null)
                    return;
                new Action(() =>
                {
                    try
                    {
                        Dictionary<string, object> columns = new Dictionary<string, object>();
                        foreach (JObject column in paramlist)
                        {
                            columns.Add(column["paramname"].ToString(), column["paramvalue"]);
                        }
                        Config.UpdateSettings(columns);
                        // The settings are already stored at this point; only the page refresh and
                        // update notice are skipped once the form has gone.
                        if (!this.IsHandleCreated || this.IsDisposed)
                            return;
                        this.BeginInvoke(new Action(this.RefreshSettingAndUpdate));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("frmPersonalSetting error: " + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmPersonalSetting error: " + ex.ToString());
            }
        }
        /// <summary>
        /// When the page finishes loading, builds one JSON object from Config.UserSetting,
        /// Settings.Default and Config and hands it to InitPersonSetting. The keys must match the
        /// names the page's JavaScript reads.
        /// </summary>
        private void OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                JObject _obj = new JObject();
                // Permissions are sent as the string PermissionHelper builds, not as the raw
                // Config value.
                _obj.Add("AccountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                _obj.Add("AutoRun", Config.UserSetting.AutoRun);
                _obj.Add("AutoLogin", Config.UserSetting.AutoLogin);
                _obj.Add("MainTopMost", Config.UserSetting.MainTopMost);
                _obj.Add("FastReplyQuoteWay", Config.UserSetting.FastReplyQuoteWay);
                _obj.Add("FastReplyInitState", Config.UserSetting.FastReplyInitState);
                _obj.Add("FastReplyDbClickSend", Config.UserSetting.FastReplyDbClickSend);
                _obj.Add("ShowMainShortCut", Config.UserSetting.ShowMainShortCut);
                // The screenshot shortcut is passed through CheckData.HotKeyString instead of
                // being sent as stored.
                _obj.Add("ScreenShortCut", CheckData.HotKeyString(Config.UserSetting.ScreenShortCut));
                _obj.Add("SendShortCut", Config.UserSetting.SendShortCut);
                _obj.Add("DefaultTranslateLng", Config.UserSetting.DefaultTranslateLng);
                _obj.Add("TranslateVMsg", Config.UserSetting.TranslateVMsg);
                _obj.Add("TranslateVLng", Config.UserSetting.TranslateVLng);
                _obj.Add("TranslateOMsg", Config.UserSetting.TranslateOMsg);
                _obj.Add("TranslateOLng", Config.UserSetting.TranslateOLng);
                _obj.Add("Language", Settings.Default.Language);
                _obj.Add("NewChatRemind", Config.UserSetting.NewChatRemind);
                _obj.Add("NewChatTip", Config.UserSetting.NewChatTip);
                _obj.Add("NewChatSound", Config.UserSetting.NewChatSound);
                // Sound entries use Config.GetSoundFile, so the page sees the resolved path for
                // each reminder kind rather than a raw setting.
                _obj.Add("NewChatSoundFile", Config.GetSoundFile(RemindKind.NewChat));
                _obj.Add("NewChatPop", Config.UserSetting.NewChatPop);
                _obj.Add("NewMsgRemind", Config.UserSetting.NewMsgRemind);
                _obj.Add("NewMsgTip", Config.UserSetting.NewMsgTip);
                _obj.Add("NewMsgSound", Config.UserSetting.NewMsgSound);
                _obj.Add("NewMsgSoundFile", Config.GetSoundFile(RemindKind.NewMsg));
                _obj.Add("NewMsgPop", Config.UserSetting.NewMsgPop);
                _obj.Add("UnreadMsgTip", Config.UserSetting.UnreadMsgTip);
                _obj.Add("NewVisitorRemind", Config.UserSetting.NewVisitorRemind);
                _obj.Add("NewVisitorTip", Config.UserSetting.NewVisitorTip);
                _obj.Add("NewVisitorSound", Config.UserSetting.NewVisitorSound);
                _obj.Add("NewVisitSound", Config.GetSoundFile(RemindKind.NewVisitor));
                _obj.Add("NewVisitorPop", Config.UserSetting.NewVisitorPop);
                _obj.Add("NewWaitRemind", Config.UserSetting.NewWaitRemind);
                _obj.Add("NewWaitTip", Config.UserSetting.NewWaitTip);
                _obj.Add("NewWaitSound", Config.UserSetting.NewWaitSound);
                _obj.Add("NewWaitSoundFile", Config.GetSoundFile(RemindKind.NewWait));
                _obj.Add("NewWaitPop", Config.UserSetting.NewWaitPop);
                _obj.Add("ChatListStyle", Settings.Default.ChatListStyle);
                _obj.Add("ChatListAutoClear", Settings.Default.ChatListAutoClear);
                _obj.Add("ChatListTimeout", Settings.Default.ChatListTimeout);
                _obj.Add("ChatListKeep", Settings.Default.ChatListKeep);
                _obj.Add("LoadChatList", Settings.Default.LoadChatList);
                _obj.Add("ChatListOrder", Settings.Default.ChatListOrder);
                _obj.Add("TurnoffWaiting", Config.UserSetting.TurnoffWaiting);
                _obj.Add("WaitingRemindEnabled", Config.UserSetting.WaitingRemindEnabled);
                _obj.Add("WaitingRemindTimeout", Config.UserSetting.WaitingRemindTimeout);
                _obj.Add("UseProxy", Settings.Default.UseProxy);
                _obj.Add("ProxyAddress", Settings.Default.ProxyAddress);
                _obj.Add("ProxyPort", Settings.Default.ProxyPort);
                _obj.Add("ProxyUsername", Settings.Default.ProxyUsername);
                _obj.Add("ProxyPassword", Settings.Default.ProxyPassword);
                _obj.Add("ProxyDomain", Settings.Default.ProxyDomain);
                _obj.Add("MiYunBind", Config.MiYunBind);
                _obj.Add("WeChatSyncChatlist", Config.UserSetting.WeChatSyncChatlist);
                _obj.Add("WeChatShieldGroupMsg", Config.UserSetting.WeChatShieldGroupMsg);
                _obj.Add("WeChatShieldBrandMsg", Config.UserSetting.WeChatShieldBrandMsg);
                _obj.Add("WeChatNetCompatible", Config.UserSetting.WeChatNetCompatible);
                _obj.Add("WeChatAutoAcceptFriend", Config.UserSetting.WeChatAutoAcceptFriend);
                _obj.Add("DisplayInputState", Settings.Default.DisplayInputState);
                _obj.Add("AutoSynchHistory", Settings.Default.AutoSynchHistory);
                // Formatting.None keeps the JSON on one line, so it can be placed directly inside
                // the script call.
                this.ExecuteJavascript(string.Format("InitPersonSetting({0});", JsonConvert.SerializeObject(_obj, Newtonsoft.Json.Formatting.None)));
            }
            catch (Exception ex)
            {
                LogHelper.Log("OnLoadEnd error: " + ex.ToString());
            }
        }
        /// <summary>
        /// Adds the developer tools entry to the window menu only when AppGlobal.DevToolsEnabled
        /// returns true.
        /// </summary>
        private void frmPersonalSetting_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
                DevToolsMenu.Append(this);
        }
        /// <summary>
        /// The base handler runs first. A WM_SYSCOMMAND whose wParam equals DevToolsMenu.MenuId
        /// then opens developer tools for the Chromium control.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == DevToolsMenu.WM_SYSCOMMAND && (int)m.WParam == DevToolsMenu.MenuId)
                this.Chromium.ShowDevTools((IntPtr?)null);
        }
        /// <summary>
        /// Disposes designer components only on an explicit dispose, then lets the base class
        /// release the browser form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout. The Load subscription here is what makes frmPersonalSetting_Load run.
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
            this.Text = "个人设置";
            this.Load += new System.EventHandler(this.frmPersonalSetting_Load);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Redraws the page from the stored settings; SetProxy queues it to the UI thread through
        /// BeginInvoke.
        /// </summary>
        private void RefreshSetting()
        {
            this.ExecuteJavascript("refreshSetting(" + SettingHelper.GetSettingJson() + ");");
        }
        /// <summary>
        /// Same page refresh as RefreshSetting, then raises AppGlobal.SettingUpdate; SaveSettings
        /// queues it after a batch is written.
        /// </summary>
        private void RefreshSettingAndUpdate()
        {
            this.ExecuteJavascript("refreshSetting(" + SettingHelper.GetSettingJson() + ");");
            AppGlobal.SettingUpdate(null, null);
        }
    }
}
