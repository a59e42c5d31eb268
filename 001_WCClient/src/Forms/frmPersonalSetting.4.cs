/*
 * Hosts the personal-settings web page in a Chromium-based form and handles the JavaScript calls
 * that page makes. Most handlers parse the page's first argument as JSON, write the values into
 * Properties.Settings.Default or Code.Config, and then navigate the page to
 * Code.Config.SettingDialogUrl again through LoadSettingPage. The proxy, hot-key and batch
 * handlers do their saving on a background delegate and send the page reload back to the UI thread
 * with BeginInvoke. formium_Load gathers every current value into one JSON object and hands it to
 * the page's top.getPersonalSettings. Resource requests under the voice-cache prefix are served
 * from local cached files, and each handler logs its exceptions instead of rethrowing them.
 */
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WCClient;
using WCClient.Code;
using WCClient.Code.Common;

namespace WCClient.Forms
{
    /// <summary>
    /// 个人设置界面
    /// </summary>
    public class frmPersonalSetting : Formium
    {
        /// <summary>
        /// Designer component container; Dispose releases it only when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Stores a single name/value pair sent by the page, for example
        /// {"name":"ChatListTimeout","value":3000}, and then reloads the page.
        /// </summary>
        private void formium_JavascriptSetProxyJsonStringFunctionCall(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Invalid JSON throws here and is logged by the catch; a literal JSON null
                // deserializes to null, and the handler then returns without changing anything.
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (obj == null)
                {
                    return;
                }
                // If the object has no "name" key, ToString is called on null and throws, so the
                // catch logs it and nothing is saved.
                string name = obj["name"].ToString();
                object propertyValue = obj["value"];
                if (string.Compare(name, "ChatListTimeout") == 0)
                {
                    int num = CheckData.Check_Int(propertyValue);
                    // Only the upper end is limited: 3000 becomes 720, 2880 stays 2880, and
                    // anything at or below 2880 passes through unchanged.
                    int value = num > 2880 ? 720 : num;
                    WCClient.Properties.Settings.Default.ChatListTimeout = value;
                    // Replaces the raw token so UpdatePropertyValue receives the limited number
                    // and not the value the page sent.
                    propertyValue = value;
                }
                CheckData.UpdatePropertyValue(name, propertyValue);
                // Saving comes after UpdatePropertyValue, so the value set directly on
                // Settings.Default above is persisted as well.
                WCClient.Properties.Settings.Default.Save();
                // Navigating to the settings page again makes it show the stored values.
                this.LoadSettingPage();
            }
            catch (Exception ex)
            {
                LogHelper.Log("formium_JavascriptSetProxyJsonStringFunctionCall 出错:" + ex.ToString());
            }
        }

        /// <summary>
        /// Lets the user pick a reminder sound for one of four kinds, copies it under a fixed name
        /// into CustomSoundDir, records the new path in the settings, and reports it to the page.
        /// </summary>
        private void formium_JavascriptSelectFileFunctionCall(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            int type;
            OpenFileDialog dlg;
            string filename;
            FileInfo fileInfo;
            string destination;
            JObject customData;
            Dictionary<string, object> dictionary2;
            try
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (obj == null)
                {
                    return;
                }
                // Type 0 is new chat, 1 new message, 2 new visitor and 3 new wait; any other
                // number falls back to new chat in both switches below.
                type = CheckData.Check_Int(obj["type"]);
                dlg = new OpenFileDialog();
                dlg.Filter = LangResources.SoundFileFilter;
                // Cancelling the dialog returns without a message and without changing anything.
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                filename = dlg.FileName;
                fileInfo = new FileInfo(filename);
                // The size limit is checked before the copy, so an oversized file leaves the
                // current custom sound untouched and the page shows a toast.
                if (fileInfo.Length > Code.Config.Sound_Size_Max)
                {
                    this.ExecuteJavascript("top.reminderToast(\"" + LangResources.SoundFileTooLarge + "\");");
                    return;
                }
                string soundName;
                switch (type)
                {
                    case 0:
                        soundName = "newchat";
                        break;
                    case 1:
                        soundName = "newmsg";
                        break;
                    case 2:
                        soundName = "newvisitor";
                        break;
                    case 3:
                        soundName = "newwait";
                        break;
                    default:
                        soundName = "newchat";
                        break;
                }
                // Type 1, for example, always becomes CustomSoundDir\newmsg.wav, whatever name or
                // extension the chosen file had.
                destination = Path.Combine(Code.Config.CustomSoundDir, soundName + ".wav");
                // Overwrite is true, so picking again replaces the earlier custom sound of the
                // same kind.
                File.Copy(filename, destination, true);
                customData = new JObject();
                customData.Add("type", type);
                customData.Add("path", destination);
                // Must stay in step with the switch above so the settings key matches the file
                // that was just written.
                switch (type)
                {
                    case 0:
                        dictionary2 = new Dictionary<string, object> { { "NewChatSoundFile", destination } };
                        break;
                    case 1:
                        dictionary2 = new Dictionary<string, object> { { "NewMsgSoundFile", destination } };
                        break;
                    case 2:
                        dictionary2 = new Dictionary<string, object> { { "NewVisitorSoundFile", destination } };
                        break;
                    case 3:
                        dictionary2 = new Dictionary<string, object> { { "NewWaitSoundFile", destination } };
                        break;
                    default:
                        dictionary2 = new Dictionary<string, object> { { "NewChatSoundFile", destination } };
                        break;
                }
                Code.Config.UpdateSettings(dictionary2);
                // The page receives an object such as {"type":1,"path":"...\\newmsg.wav"} and can
                // update the matching field.
                this.ExecuteJavascript("top.setContentFromJavaScript(" + JsonConvert.SerializeObject(customData, Formatting.None) + ");");
            }
            catch (Exception ex)
            {
                LogHelper.Log("formium_JavascriptSetProxyJsonStringFunctionCall 出错:" + ex.ToString());
            }
        }

        /// <summary>
        /// Plays a preview of a reminder sound; the numeric type is cast straight to RemindKind,
        /// and if no file exists at the resolved path nothing plays.
        /// </summary>
        private void formium_JavascriptPlayRemindSoundFunctionCall(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (obj == null)
                {
                    return;
                }
                int num = CheckData.Check_Int(obj["type"]);
                string filename = Code.Config.GetSoundFile((RemindKind)num);
                if (File.Exists(filename))
                {
                    SoundPlayer.PlaySoundFile(filename);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("formium_JavascriptPlayRemindSoundFunctionCall 出错:" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs before each resource request and registers a local file for voice-cache URLs that
        /// are not yet in WebResources.
        /// </summary>
        private void formium_BeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                bool flag = e.Request.Url.StartsWith("http://voicecache.example/");
                if (flag && !this.Chromium.WebResources.ContainsKey(e.Request.Url))
                {
                    // Removing the prefix leaves the relative name, so prefix + "a.wav" is looked
                    // up as CacheVoiceDir\a.wav.
                    string text = Path.Combine(Code.Config.CacheVoiceDir, e.Request.Url.Replace("http://voicecache.example/", ""));
                    if (File.Exists(text))
                    {
                        WebResource localFile = this.Chromium.GetLocalFile(Path.Combine(Code.Config.CacheVoiceDir, text));
                        if (localFile != null)
                        {
                            // Registration is keyed by the full URL, so the ContainsKey check
                            // above skips the disk lookup on later requests for the same voice.
                            this.Chromium.WebResources.Add(e.Request.Url, localFile);
                        }
                    }
                }
                // The request is continued whether or not a local file was registered, so requests
                // outside the prefix load normally.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log("formium_BeforeResourceLoad 出错:" + ex.ToString());
            }
        }

        /// <summary>
        /// Saves the five proxy fields from the page on a background delegate, so the UI thread is
        /// not held up while the settings file is written.
        /// </summary>
        private void formium_JavascriptSetParametersFunctionCall(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (obj != null)
                {
                    Action cb = () =>
                    {
                        try
                        {
                            WCClient.Properties.Settings settings = WCClient.Properties.Settings.Default;
                            // Each value passes through CheckData's converters, which take the raw
                            // JToken the page sent.
                            settings.UseProxy = CheckData.Check_Int(obj["useproxy"]);
                            settings.ProxyAddress = CheckData.Check_String(obj["proxyaddress"]);
                            settings.ProxyPort = CheckData.Check_Int(obj["proxyport"]);
                            settings.ProxyUsername = CheckData.Check_String(obj["proxyusername"]);
                            settings.ProxyPassword = CheckData.Check_String(obj["proxypassword"]);
                            settings.Save();
                            // The form may have been closed before the background work finishes;
                            // the reload is only queued while the form still has a live window
                            // handle.
                            if (this.IsHandleCreated && !this.IsDisposed)
                            {
                                // The reload must run on the UI thread, because LoadSettingPage
                                // calls ExecuteJavascript on the form.
                                this.BeginInvoke(new Action(this.LoadSettingPage));
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("formium_JavascriptSetParametersFunctionCall 出错:" + ex.ToString());
                        }
                    };
                    cb.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("formium_JavascriptSetParametersFunctionCall 出错:" + ex.ToString());
            }
        }

        /// <summary>
        /// Stores a hot-key name/value pair on a background delegate, then reloads the page and
        /// notifies the app on the UI thread.
        /// </summary>
        private void formium_JavascriptSetHotKeyParametersFunctionCall(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject jobject = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (jobject != null)
                {
                    Action cb = () =>
                    {
                        try
                        {
                            string paramname = jobject["name"].ToString();
                            string text = jobject["value"].ToString();
                            if (string.Compare(paramname, "shortcut_screenshot") == 0)
                            {
                                int key = 0;
                                int value = 0;
                                // If the shortcut text parses, it is stored as the two numbers
                                // joined by "+", for example key 2 and value 65 give "2+65"; empty
                                // or unparsable text is stored as sent.
                                if (!string.IsNullOrEmpty(text) && CheckData.Check_ShortCut(text, ref key, ref value))
                                {
                                    text = string.Concat(key, "+", value);
                                }
                            }
                            Code.Config.UpdateSetting(paramname, text);
                            if (this.IsHandleCreated && !this.IsDisposed)
                            {
                                // The screenshot shortcut is re-registered only after the new
                                // value has been written by UpdateSetting above.
                                this.BeginInvoke(new Action(() =>
                                {
                                    this.LoadSettingPage();
                                    if (string.Compare(paramname, "shortcut_screenshot") == 0)
                                    {
                                        // Walks Application.OpenForms by index and calls
                                        // HotKeyScreenShot_Reg(false) on each form named
                                        // SettingHotKey.
                                        for (int i = 0; i < Application.OpenForms.Count; i++)
                                        {
                                            if (Application.OpenForms[i].Name == "SettingHotKey")
                                            {
                                                (Application.OpenForms[i] as frmMain).HotKeyScreenShot_Reg(false);
                                            }
                                        }
                                    }
                                    // Runs after every hot-key change, not only after a screenshot
                                    // shortcut change.
                                    AppGlobal.SettingUpdate(null, null);
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("formium_JavascriptSetHotKeyParametersFunctionCall 出错:" + ex.ToString());
                        }
                    };
                    cb.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("formium_JavascriptSetHotKeyParametersFunctionCall 出错:" + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the browser developer tools when the page asks for them.
        /// </summary>
        private void formium_JavascriptShowDevToolsFunctionCall(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.ShowDevTools(null);
        }

        /// <summary>
        /// Applies a batch such as [{"name":"a","value":1},{"name":"b","value":true}] as one
        /// UpdateSettings call.
        /// </summary>
        private void formium_JavascriptSetParameterFunctionCall(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JArray paramlist = JsonConvert.DeserializeObject<JArray>(e.Arguments[0].ToString());
                if (paramlist != null)
                {
                    Action cb = () =>
                    {
                        try
                        {
                            Dictionary<string, object> dictionary = new Dictionary<string, object>();
                            // A repeated name makes Dictionary.Add throw, and an array element
                            // that is not an object makes the cast throw; either way the whole
                            // batch is dropped and the error is logged.
                            foreach (JToken token in paramlist)
                            {
                                JObject obj = (JObject)token;
                                // Values are passed on as JTokens, not converted, so
                                // UpdateSettings receives them in JSON form.
                                dictionary.Add(obj["name"].ToString(), obj["value"]);
                            }
                            Code.Config.UpdateSettings(dictionary);
                            if (this.IsHandleCreated && !this.IsDisposed)
                            {
                                // Unlike the proxy handler, this path also calls
                                // AppGlobal.SettingUpdate after the reload, through
                                // RefreshSettingPage.
                                this.BeginInvoke(new Action(this.RefreshSettingPage));
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("formium_JavascriptSetParametersFunctionCall 出错:" + ex.ToString());
                        }
                    };
                    cb.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("formium_JavascriptSetParametersFunctionCall 出错:" + ex.ToString());
            }
        }

        /// <summary>
        /// When the page finishes loading, collects the current settings into one object and passes
        /// it to top.getPersonalSettings, so the page renders with the stored state.
        /// </summary>
        private void formium_Load(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // The key names here must match the names the setter handlers read back, such as
                // "useproxy" or "ChatListTimeout", or a round trip through the page would lose
                // values.
                JObject customData = new JObject();
                customData.Add("waitpop", Code.Config.UserSetting.NewWaitPop);
                customData.Add("waitremind", Code.Config.UserSetting.NewWaitRemind);
                customData.Add("waittip", Code.Config.UserSetting.NewWaitTip);
                customData.Add("waitsound", Code.Config.UserSetting.NewWaitSound);
                customData.Add("msgpop", Code.Config.UserSetting.NewMsgPop);
                customData.Add("msgremind", Code.Config.UserSetting.NewMsgRemind);
                customData.Add("msgtip", Code.Config.UserSetting.NewMsgTip);
                customData.Add("msgsound", Code.Config.UserSetting.NewMsgSound);
                customData.Add("chatpop", Code.Config.UserSetting.NewChatPop);
                customData.Add("chatremind", Code.Config.UserSetting.NewChatRemind);
                customData.Add("chattip", Code.Config.UserSetting.NewChatTip);
                customData.Add("chatsound", Code.Config.UserSetting.NewChatSound);
                customData.Add("visitorpop", Code.Config.UserSetting.NewVisitorPop);
                customData.Add("visitorremind", Code.Config.UserSetting.NewVisitorRemind);
                customData.Add("visitortip", Code.Config.UserSetting.NewVisitorTip);
                customData.Add("visitorsound", Code.Config.UserSetting.NewVisitorSound);
                // Sends the path each kind currently resolves to through GetSoundFile, the same
                // lookup the preview handler uses.
                customData.Add("NewChatSoundFile", Code.Config.GetSoundFile(RemindKind.NewChat));
                customData.Add("NewMsgSoundFile", Code.Config.GetSoundFile(RemindKind.NewMsg));
                customData.Add("NewVisitorSoundFile", Code.Config.GetSoundFile(RemindKind.NewVisitor));
                customData.Add("NewWaitSoundFile", Code.Config.GetSoundFile(RemindKind.NewWait));
                // The account permission is sent as the string form built by PermissionHelper.
                customData.Add("propertypermission", PermissionHelper.GetAccountPermissionString(Code.Config.AccountPermission));

                // The section below comes from the application settings object; the blocks around
                // it come from Code.Config.UserSetting.
                WCClient.Properties.Settings settings = WCClient.Properties.Settings.Default;
                customData.Add("language", settings.Language);
                customData.Add("useproxy", settings.UseProxy);
                customData.Add("proxyaddress", settings.ProxyAddress);
                customData.Add("proxyport", settings.ProxyPort);
                customData.Add("proxyusername", settings.ProxyUsername);
                customData.Add("proxypassword", settings.ProxyPassword);
                customData.Add("proxydomain", settings.ProxyDomain);

                customData.Add("toonline", Code.Config.UserSetting.WaitingRemindEnabled);
                customData.Add("toonlinetimeout", Code.Config.UserSetting.WaitingRemindTimeout);
                customData.Add("turnofftoonline", Code.Config.UserSetting.TurnoffWaiting);
                customData.Add("every10sclearunreadmsg", Code.Config.UserSetting.UnreadMsgTip);
                customData.Add("defaulttranslatelng", Code.Config.UserSetting.DefaultTranslateLng);
                customData.Add("translateomsg", Code.Config.UserSetting.TranslateOMsg);
                customData.Add("translatevmsg", Code.Config.UserSetting.TranslateVMsg);
                customData.Add("translateolng", Code.Config.UserSetting.TranslateOLng);
                customData.Add("translatevlng", Code.Config.UserSetting.TranslateVLng);
                customData.Add("shortcut_send", Code.Config.UserSetting.SendShortCut);
                // The stored shortcut goes through HotKeyString, so the page gets a display form
                // and not the stored text.
                customData.Add("shortcut_screenshot", CheckData.HotKeyString(Code.Config.UserSetting.ScreenShortCut));
                customData.Add("keeplogon", Code.Config.UserSetting.AutoLogin);
                customData.Add("autorun", Code.Config.UserSetting.AutoRun);
                customData.Add("WeChatSyncChatlist", Code.Config.UserSetting.WeChatSyncChatlist);
                customData.Add("WeChatShieldGroupMsg", Code.Config.UserSetting.WeChatShieldGroupMsg);
                customData.Add("WeChatShieldBrandMsg", Code.Config.UserSetting.WeChatShieldBrandMsg);
                customData.Add("WeChatNetCompatible", Code.Config.UserSetting.WeChatNetCompatible);
                customData.Add("WeChatAutoAcceptFriend", Code.Config.UserSetting.WeChatAutoAcceptFriend);
                customData.Add("ShowMainShortCut", Code.Config.UserSetting.ShowMainShortCut);
                customData.Add("FastReplyQuoteWay", Code.Config.UserSetting.FastReplyQuoteWay);
                customData.Add("FastReplyDbClickSend", Code.Config.UserSetting.FastReplyDbClickSend);
                customData.Add("FastReplyInitState", Code.Config.UserSetting.FastReplyInitState);
                customData.Add("MainTopMost", Code.Config.UserSetting.MainTopMost);
                customData.Add("TelsaRenBind", Code.Config.TelsaRenBind);
                customData.Add("ChatListStyle", settings.ChatListStyle);
                customData.Add("ChatListAutoClear", settings.ChatListAutoClear);
                customData.Add("ChatListTimeout", settings.ChatListTimeout);
                customData.Add("ChatListKeep", settings.ChatListKeep);
                customData.Add("LoadChatList", settings.LoadChatList);
                customData.Add("ChatListOrder", settings.ChatListOrder);
                customData.Add("DisplayInputState", settings.DisplayInputState);
                customData.Add("AutoSynchHistory", settings.AutoSynchHistory);

                // JObject.Add throws on a duplicate key, so each key may appear only once above or
                // the page receives nothing.
                this.ExecuteJavascript("top.getPersonalSettings(" + JsonConvert.SerializeObject(customData, Formatting.None) + ");");
            }
            catch (Exception ex)
            {
                LogHelper.Log("formium_Load 出错:" + ex.ToString());
            }
        }

        /// <summary>
        /// The DevTools system-menu item is added only when AppGlobal.DevToolsEnabled returns true,
        /// so WndProc only sees that command in that case.
        /// </summary>
        private void frmPersonalSetting_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                SysMenuHelper.AppendDevToolsMenu(this);
            }
        }

        /// <summary>
        /// The base procedure runs first so that normal system-menu commands are still handled;
        /// afterwards the custom DevTools command opens the developer tools.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == SysMenuHelper.WM_SYSCOMMAND && (int)m.WParam == SysMenuHelper.IDM_DEVTOOLS)
            {
                this.Chromium.ShowDevTools(null);
            }
        }

        /// <summary>
        /// Releases the designer container before the base form disposes itself.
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
        /// Sets size, position and title, and hooks only the form's Load event; the browser
        /// handlers above are not attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(676, 490);
            this.Margin = new Padding(2);
            this.Name = "frmPersonalSetting";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "个人设置";
            this.Load += new EventHandler(this.frmPersonalSetting_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// location.replace swaps the current history entry, so going back in the page does not
        /// return to the earlier copy of the settings page.
        /// </summary>
        private void LoadSettingPage()
        {
            this.ExecuteJavascript("window.location.replace(\"" + Code.Config.SettingDialogUrl + "\");");
        }

        /// <summary>
        /// Reloads the page and then calls AppGlobal.SettingUpdate with null arguments, in that
        /// order.
        /// </summary>
        private void RefreshSettingPage()
        {
            this.LoadSettingPage();
            AppGlobal.SettingUpdate(null, null);
        }
    }
}
