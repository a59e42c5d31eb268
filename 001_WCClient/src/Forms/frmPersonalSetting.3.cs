using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing;
using Microsoft.Win32;
using NetDimension.WinForm;
using Net.HtmlUI;
using Chromium.Event;
using WCClient.Code;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Chromium.Remote;
using Chromium;
using WCClient.Code.Common;

namespace WCClient.Forms
{
    public partial class frmPersonalSetting : Formium
    {
        /// <summary>
        /// Expects one object with `paramname` and `paramvalue`. A missing `paramname` makes
        /// `ToString()` throw, and the catch logs it, so nothing is saved and the page gets no
        /// `SettingResult`.
        /// </summary>
        private void ItemChangeValue(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string name;
            object value;
            try
            {
                // `DeserializeObject` returns null for the JSON literal null, which the next check
                // turns into a silent return; text that is not JSON throws and is logged.
                JObject param = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (param == null)
                {
                    return;
                }

                name = param["paramname"].ToString();
                value = param["paramvalue"];

                // `string.Compare` is case-sensitive, so only the exact name `ChatListTimeout`
                // gets the range check; every other name is written unchanged.
                if (string.Compare(name, "ChatListTimeout") == 0)
                {
                    int timeout = CheckData.Check_Int(value);
                    // Values above 2880 are reset to 720, not capped at 2880: 3000 becomes 720,
                    // 2880 stays 2880, and zero or negative results pass through.
                    timeout = timeout > 2880 ? 720 : timeout;
                    WCClient.Properties.Settings.Default.ChatListTimeout = timeout;
                    // Replaces the original `JToken` with the adjusted int, so
                    // `UpdatePropertyValue` writes the same number that was just assigned
                    // directly.
                    value = timeout;
                }

                CheckData.UpdatePropertyValue(name, value);
                // Persists the user settings, then confirms to the page; `ShowSaveResult` runs
                // only after a successful save.
                WCClient.Properties.Settings.Default.Save();
                this.ShowSaveResult();
            }
            catch (Exception ex)
            {
                LogHelper.Log("ItemChangeValue error: " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Lets the user pick a sound for reminder `kind` 0–3, copies it into `CustomSoundDir`
        /// under a fixed name, records that path in `Config` under the matching RM key, and reports
        /// `{kind, filename}` to `SoundFileResult`. Cancelling the dialog returns without any
        /// change.
        /// </summary>
        private void OpenSoundFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            int kind;
            OpenFileDialog fileDialog;
            string soundfile;
            string targetfile;
            JObject result;
            Dictionary<string, object> dic;

            try
            {
                JObject param = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (param == null)
                {
                    return;
                }
                kind = CheckData.Check_Int(param["kind"]);

                fileDialog = new OpenFileDialog();
                fileDialog.Filter = SoundText.FileFilter();

                if (fileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                soundfile = fileDialog.FileName;
                FileInfo info = new FileInfo(soundfile);

                // `FileInfo.Length` is in bytes, so `Sound_Size_Max` is compared as a byte count;
                // an oversized file only produces an alert and nothing is copied.
                if (info.Length > WCClient.Code.Config.Sound_Size_Max)
                {
                    // The message is placed inside single quotes in the script, so the text
                    // returned by `FileTooLarge` is inserted as-is.
                    this.ExecuteJavascript("alert('" + SoundText.FileTooLarge() + "')");
                    return;
                }

                string tfile;

                // 0 maps to FriendNew, 1 to GroupNew, 2 to ReadAll and 3 to Unread; any other
                // number falls back to FriendNew, e.g. kind 7 writes `FriendNew.wav` while
                // `result` still reports kind 7.
                switch (kind)
                {
                    case 0:
                        tfile = "FriendNew";
                        break;
                    case 1:
                        tfile = "GroupNew";
                        break;
                    case 2:
                        tfile = "ReadAll";
                        break;
                    case 3:
                        tfile = "Unread";
                        break;
                    default:
                        tfile = "FriendNew";
                        break;
                }

                // Because each kind has a fixed file name, a new pick for the same kind overwrites
                // the earlier copy (`File.Copy` with overwrite true).
                targetfile = Path.Combine(WCClient.Code.Config.CustomSoundDir, tfile + ".wav");

                File.Copy(soundfile, targetfile, true);

                result = new JObject();
                result.Add("kind", (JToken)kind);
                result.Add("filename", (JToken)targetfile);

                dic = new Dictionary<string, object>();

                // This switch must stay in step with the one above: kind 0 goes with FriendNew and
                // RM004, 1 with RM005, 2 with RM006, 3 with RM007, and the same fallback to RM004
                // applies. These are the keys `ChromiumBrowser_LoadEnd` sends to the page.
                switch (kind)
                {
                    case 0:
                        dic.Add("RM004", targetfile);
                        break;
                    case 1:
                        dic.Add("RM005", targetfile);
                        break;
                    case 2:
                        dic.Add("RM006", targetfile);
                        break;
                    case 3:
                        dic.Add("RM007", targetfile);
                        break;
                    default:
                        dic.Add("RM004", targetfile);
                        break;
                }
                WCClient.Code.Config.UpdateSettings(dic);

                // `Formatting.None` keeps the JSON on one line so it can be spliced directly into
                // the call as an object literal.
                this.ExecuteJavascript("SoundFileResult(" + result.ToString(Newtonsoft.Json.Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                LogHelper.Log("OpenSoundFile error: " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Plays the currently configured sound for a reminder kind so the user can hear it. The
        /// int is cast straight to `RemindKind` without a range check, and when `GetSoundFile`
        /// yields a path that does not exist nothing plays and nothing is reported.
        /// </summary>
        private void RemindSoundTest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            int kind;
            string file;
            try
            {
                JObject param = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (param == null)
                {
                    return;
                }

                kind = CheckData.Check_Int(param["kind"]);
                file = (string)WCClient.Code.Config.GetSoundFile((RemindKind)kind);

                if (File.Exists(file))
                {
                    SoundPlayer.PlaySoundFile(file);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("RemindSoundTest error: " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Maps requests under the voice resource prefix onto files in `CacheVoiceDir`. The host
        /// part of the URL is removed, so a request ending in `voice/a.mp3` is looked up as
        /// `CacheVoiceDir\voice\a.mp3`. Found files are added to `WebResources` under the request
        /// URL.
        /// </summary>
        private void ChromiumBrowser_BeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                string url;
                string file;
                WebResource webResource;

                url = e.Request.Url;

                // The `ContainsKey` test keeps a repeated request for the same URL from calling
                // `Add` twice, which would throw on the duplicate key.
                if (url.StartsWith("http://res.example/voice/") && !this.Chromium.WebResources.ContainsKey(url))
                {
                    file = Path.Combine(WCClient.Code.Config.CacheVoiceDir, url.Replace("http://res.example/", ""));

                    if (File.Exists(file))
                    {
                        webResource = (WebResource)this.Chromium.GetLocalFile(Path.Combine(WCClient.Code.Config.CacheVoiceDir, file));

                        if (webResource != null)
                        {
                            this.Chromium.WebResources.Add(url, webResource);
                        }
                    }
                }
                // Lets the request proceed whether or not a local file was registered; URLs that
                // do not match fall straight through to here.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log("ChromiumBrowser_BeforeResourceLoad error: " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Saves the five proxy fields from the page object into `Properties.Settings.Default`. The
        /// outer try covers only parsing, because the delegate runs after this method has returned;
        /// its own try is what logs errors from saving.
        /// </summary>
        private void OpenProxyInfo(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject param = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (param == null)
                {
                    return;
                }

                // `Action.BeginInvoke(null, null)` queues the lambda on the thread pool, so the
                // settings write and `Save` run off the calling thread.
                new Action(() =>
                {
                    try
                    {
                        WCClient.Properties.Settings.Default.UseProxy = CheckData.Check_Int(param["UseProxy"]);
                        WCClient.Properties.Settings.Default.ProxyAddress = CheckData.Check_String(param["ProxyAddress"]);
                        WCClient.Properties.Settings.Default.ProxyPort = CheckData.Check_Int(param["ProxyPort"]);
                        WCClient.Properties.Settings.Default.ProxyUsername = CheckData.Check_String(param["ProxyUsername"]);
                        WCClient.Properties.Settings.Default.ProxyPassword = CheckData.Check_String(param["ProxyPassword"]);
                        WCClient.Properties.Settings.Default.Save();

                        // `Control.BeginInvoke` throws without a window handle, so a form that was
                        // closed or never shown while saving simply skips the confirmation.
                        if (!this.IsHandleCreated || this.IsDisposed)
                        {
                            return;
                        }
                        this.BeginInvoke(new Action(this.ShowSaveResult));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("OpenProxyInfo error: " + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("OpenProxyInfo error: " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Stores one named setting through `Config.UpdateSetting`. For `ScreenShortCut`, text that
        /// `Check_ShortCut` accepts is stored as `"modifier:key"` (e.g. modifier 2 and key 65 give
        /// `"2:65"`), while empty or unparsed text is stored as received. On the form's thread it
        /// then confirms, re-registers the screenshot hotkey on open main forms, and raises the
        /// global settings update.
        /// </summary>
        private void ShortCutChangeValue(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject param = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (param == null)
                {
                    return;
                }

                new Action(() =>
                {
                    try
                    {
                        string name = param["paramname"].ToString();
                        // Read inside the delegate, so a missing key throws here and is logged by
                        // the inner catch, not the outer one.
                        string value = param["paramvalue"].ToString();

                        if (string.Compare(name, "ScreenShortCut") == 0)
                        {
                            int modifier = 0;
                            int key = 0;

                            if (!string.IsNullOrEmpty(value) && CheckData.Check_ShortCut(value, ref modifier, ref key))
                            {
                                value = modifier + ":" + key;
                            }
                        }

                        WCClient.Code.Config.UpdateSetting(name, value);

                        if (!this.IsHandleCreated || this.IsDisposed)
                        {
                            return;
                        }
                        // Everything that touches the page or other forms is marshalled to the UI
                        // thread; only the `UpdateSetting` call above runs in the background.
                        this.BeginInvoke(new Action(() =>
                        {
                            this.ShowSaveResult();

                            if (string.Compare(name, "ScreenShortCut") == 0)
                            {
                                // Walks `Application.OpenForms` on the UI thread and calls
                                // `HotKeyScreenShot_Reg(false)` on each form whose `Name` is
                                // `frmMain`, so the saved shortcut takes effect without
                                // restarting.
                                for (int i = 0; i < Application.OpenForms.Count; i++)
                                {
                                    if (Application.OpenForms[i].Name == "frmMain")
                                    {
                                        (Application.OpenForms[i] as frmMain).HotKeyScreenShot_Reg(false);
                                    }
                                }
                            }

                            // Called for every setting name, not only the shortcut, so listeners
                            // learn about any change saved here.
                            WCClient.Code.AppGlobal.SettingUpdate(null, null);
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("ShortCutChangeValue error: " + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("ShortCutChangeValue error: " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Opens the developer tools for this form on request from the page, with a null argument.
        /// </summary>
        private void OpenDevTools(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.ShowDevTools(null);
        }

        /// <summary>
        /// Takes a JSON array of `{paramname, paramvalue}` objects and writes them in one
        /// `UpdateSettings` call. An empty array passes an empty dictionary; an element that is not
        /// an object, or a repeated `paramname` (`Dictionary.Add` throws), aborts the whole batch
        /// before anything is written.
        /// </summary>
        private void SettingListChange(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JArray paramlist = JsonConvert.DeserializeObject<JArray>(e.Arguments[0].ToString());
                if (paramlist == null)
                {
                    return;
                }

                new Action(() =>
                {
                    try
                    {
                        Dictionary<string, object> setting = new Dictionary<string, object>();
                        foreach (JObject value in paramlist)
                        {
                            setting.Add(value["paramname"].ToString(), value["paramvalue"]);
                        }
                        WCClient.Code.Config.UpdateSettings(setting);

                        if (!this.IsHandleCreated || this.IsDisposed)
                        {
                            return;
                        }
                        // Uses the variant that also raises `AppGlobal.SettingUpdate`, since a
                        // batch may touch settings that other windows read.
                        this.BeginInvoke(new Action(this.ShowSaveResultAndNotify));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("OpenProxyInfo error: " + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("OpenProxyInfo error: " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Builds the full snapshot the page needs to populate its controls and passes it to
        /// `InitialTrigger`. Values come from two stores, `Config.UserSetting` and
        /// `Properties.Settings.Default`, plus three derived forms: the permission string, the
        /// hotkey text from `HotKeyString`, and the sound file paths from `GetSoundFile`.
        /// </summary>
        private void ChromiumBrowser_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                JObject result = new JObject();
                result.Add("Account_permission", (JToken)(string)WCClient.Code.PermissionHelper.GetAccountPermissionString(WCClient.Code.Config.AccountPermission));
                result.Add("AutoRun", (JToken)WCClient.Code.Config.UserSetting.AutoRun);
                result.Add("AutoLogin", (JToken)WCClient.Code.Config.UserSetting.AutoLogin);
                result.Add("WindowTop", (JToken)WCClient.Code.Config.UserSetting.MainTopMost);
                result.Add("FastReplyQuoteWay", (JToken)WCClient.Code.Config.UserSetting.FastReplyQuoteWay);
                result.Add("FastReplyInitState", (JToken)WCClient.Code.Config.UserSetting.FastReplyInitState);
                result.Add("FastReplyDbClickSend", (JToken)WCClient.Code.Config.UserSetting.FastReplyDbClickSend);
                result.Add("ShowMainShortCut", (JToken)WCClient.Code.Config.UserSetting.ShowMainShortCut);
                // Sent as display text produced by `HotKeyString`, whereas `ShortCutChangeValue`
                // stores the value as `"modifier:key"` when it can parse it.
                result.Add("ScreenShortCut", (JToken)(string)CheckData.HotKeyString(WCClient.Code.Config.UserSetting.ScreenShortCut));
                result.Add("SendShortCut", (JToken)WCClient.Code.Config.UserSetting.SendShortCut);
                result.Add("DefaultTranslateLng", (JToken)WCClient.Code.Config.UserSetting.DefaultTranslateLng);
                result.Add("TranslateVMsg", (JToken)WCClient.Code.Config.UserSetting.TranslateVMsg);
                result.Add("TranslateVLng", (JToken)WCClient.Code.Config.UserSetting.TranslateVLng);
                result.Add("TranslateOMsg", (JToken)WCClient.Code.Config.UserSetting.TranslateOMsg);
                result.Add("TranslateOLng", (JToken)WCClient.Code.Config.UserSetting.TranslateOLng);
                result.Add("Language", (JToken)WCClient.Properties.Settings.Default.Language);
                result.Add("NewChatRemind", (JToken)WCClient.Code.Config.UserSetting.NewChatRemind);
                result.Add("NewChatTip", (JToken)WCClient.Code.Config.UserSetting.NewChatTip);
                result.Add("NewChatSound", (JToken)WCClient.Code.Config.UserSetting.NewChatSound);
                // The RM004–RM007 keys match those `OpenSoundFile` writes, so a newly picked sound
                // shows up here the next time the page loads.
                result.Add("RM004", (JToken)(string)WCClient.Code.Config.GetSoundFile(RemindKind.NewChat));
                result.Add("NewChatPop", (JToken)WCClient.Code.Config.UserSetting.NewChatPop);
                result.Add("NewMsgRemind", (JToken)WCClient.Code.Config.UserSetting.NewMsgRemind);
                result.Add("NewMsgTip", (JToken)WCClient.Code.Config.UserSetting.NewMsgTip);
                result.Add("NewMsgSound", (JToken)WCClient.Code.Config.UserSetting.NewMsgSound);
                result.Add("RM005", (JToken)(string)WCClient.Code.Config.GetSoundFile(RemindKind.NewMsg));
                result.Add("NewMsgPop", (JToken)WCClient.Code.Config.UserSetting.NewMsgPop);
                result.Add("UnreadMsgTip", (JToken)WCClient.Code.Config.UserSetting.UnreadMsgTip);
                result.Add("NewVisitorRemind", (JToken)WCClient.Code.Config.UserSetting.NewVisitorRemind);
                result.Add("NewVisitorTip", (JToken)WCClient.Code.Config.UserSetting.NewVisitorTip);
                result.Add("NewVisitorSound", (JToken)WCClient.Code.Config.UserSetting.NewVisitorSound);
                result.Add("RM006", (JToken)(string)WCClient.Code.Config.GetSoundFile(RemindKind.NewVisitor));
                result.Add("NewVisitorPop", (JToken)WCClient.Code.Config.UserSetting.NewVisitorPop);
                result.Add("NewWaitRemind", (JToken)WCClient.Code.Config.UserSetting.NewWaitRemind);
                result.Add("NewWaitTip", (JToken)WCClient.Code.Config.UserSetting.NewWaitTip);
                result.Add("NewWaitSound", (JToken)WCClient.Code.Config.UserSetting.NewWaitSound);
                result.Add("RM007", (JToken)(string)WCClient.Code.Config.GetSoundFile(RemindKind.NewWait));
                result.Add("NewWaitPop", (JToken)WCClient.Code.Config.UserSetting.NewWaitPop);
                result.Add("ChatListStyle", (JToken)WCClient.Properties.Settings.Default.ChatListStyle);
                result.Add("ChatListAutoClear", (JToken)WCClient.Properties.Settings.Default.ChatListAutoClear);
                result.Add("ChatListTimeout", (JToken)WCClient.Properties.Settings.Default.ChatListTimeout);
                result.Add("ChatListKeep", (JToken)WCClient.Properties.Settings.Default.ChatListKeep);
                result.Add("LoadChatList", (JToken)WCClient.Properties.Settings.Default.LoadChatList);
                result.Add("ChatListOrder", (JToken)WCClient.Properties.Settings.Default.ChatListOrder);
                result.Add("TurnoffWaiting", (JToken)WCClient.Code.Config.UserSetting.TurnoffWaiting);
                result.Add("WaitingRemindEnabled", (JToken)WCClient.Code.Config.UserSetting.WaitingRemindEnabled);
                result.Add("WaitingRemindTimeout", (JToken)WCClient.Code.Config.UserSetting.WaitingRemindTimeout);
                result.Add("UseProxy", (JToken)WCClient.Properties.Settings.Default.UseProxy);
                result.Add("ProxyAddress", (JToken)WCClient.Properties.Settings.Default.ProxyAddress);
                result.Add("ProxyPort", (JToken)WCClient.Properties.Settings.Default.ProxyPort);
                result.Add("ProxyUsername", (JToken)WCClient.Properties.Settings.Default.ProxyUsername);
                result.Add("ProxyPassword", (JToken)WCClient.Properties.Settings.Default.ProxyPassword);
                result.Add("ProxyDomain", (JToken)WCClient.Properties.Settings.Default.ProxyDomain);
                result.Add("SavePWD", (JToken)WCClient.Code.Config.TelsaRenBind);
                result.Add("WeChatSyncChatlist", (JToken)WCClient.Code.Config.UserSetting.WeChatSyncChatlist);
                result.Add("WeChatShieldGroupMsg", (JToken)WCClient.Code.Config.UserSetting.WeChatShieldGroupMsg);
                result.Add("WeChatShieldBrandMsg", (JToken)WCClient.Code.Config.UserSetting.WeChatShieldBrandMsg);
                result.Add("WeChatNetCompatible", (JToken)WCClient.Code.Config.UserSetting.WeChatNetCompatible);
                result.Add("WeChatAutoAcceptFriend", (JToken)WCClient.Code.Config.UserSetting.WeChatAutoAcceptFriend);
                result.Add("DisplayInputState", (JToken)WCClient.Properties.Settings.Default.DisplayInputState);
                result.Add("AutoSynchHistory", (JToken)WCClient.Properties.Settings.Default.AutoSynchHistory);

                // Sends a single-line JSON literal; if any value above throws, no `InitialTrigger`
                // call is made and the error is only logged.
                this.ExecuteJavascript("InitialTrigger(" + result.ToString(Newtonsoft.Json.Formatting.None) + ")");
                return;
            }
            catch (Exception ex)
            {
                LogHelper.Log("TextBrowser_LoadEnd error: " + ex.ToString());
                return;
            }
        }

        #region 事件处理
        /// <summary>
        /// Registers the developer-tools hook only when `AppGlobal.DevToolsEnabled()` is true; the
        /// handler is wired in `InitializeComponent`.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            if (!WCClient.Code.AppGlobal.DevToolsEnabled())
            {
                return;
            }
            CustomNativeMessage.RegisterDevTools(this);
        }

        /// <summary>
        /// In CEF, returning true from drag-enter cancels the drag, so drops onto the browser are
        /// refused.
        /// </summary>
        private static void Chromium_DragEnter(object sender, CfxOnDragEnterEventArgs args)
        {
            args.SetReturnValue(true);
        }
        #endregion

        /// <summary>
        /// Lets the base class handle every message first, then opens the developer tools on the
        /// browser for the `WM_SHOWMEPLEASE` message whose `WParam` equals `WM_DEVTOOLS`.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == CustomNativeMessage.WM_SHOWMEPLEASE && (int)m.WParam == CustomNativeMessage.WM_DEVTOOLS)
            {
                this.Chromium.ShowDevTools(null);
            }
        }

        /// <summary>
        /// Disposes the designer `components` container only on an explicit dispose, then lets the
        /// base class release the browser and window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup: fixed client size, centred start position, the window title, and
        /// the `Load` hookup to `Form_Load`.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmPersonalSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(676, 490);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "frmPersonalSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "系统设置";
            this.Load += new System.EventHandler(this.Form_Load);
            this.ResumeLayout(false);
        }

        #region 设置相关
        /// <summary>
        /// Tells the page that saving succeeded using localized text inside a single-quoted script
        /// string. The background handlers reach it through `BeginInvoke`, so it runs on the form's
        /// thread.
        /// </summary>
        private void ShowSaveResult()
        {
            this.ExecuteJavascript("SettingResult('" + LangText.SaveSuccess() + "')");
        }

        /// <summary>
        /// Same confirmation, followed by `AppGlobal.SettingUpdate(null, null)` so other parts of
        /// the client pick up the saved batch.
        /// </summary>
        private void ShowSaveResultAndNotify()
        {
            this.ExecuteJavascript("SettingResult('" + LangText.SaveSuccess() + "')");
            WCClient.Code.AppGlobal.SettingUpdate(null, null);
        }
        #endregion
    }
}
