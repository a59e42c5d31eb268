/*
 * Provides the personal-settings window, which hosts a Chromium page and answers its V8 callbacks.
 * Each fom_* handler parses the JSON text in the first callback argument and writes the values to
 * Properties.Settings.Default or Code.Config. It then pushes a refresh script back to the page
 * through ExecuteJavascript. Handle_ChilTabReady goes the other way, gathering every current
 * setting into one JSON object when the page finishes loading. Several handlers save on an
 * asynchronously invoked delegate and marshal page updates back to the UI thread with BeginInvoke.
 * RequestHandler_OnBeforeResourceLoad maps certain request URLs to cached voice files on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Net.HtmlUI;
using Chromium.Event;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    /// <summary>
    /// 类名：个人设置
    /// </summary>

    public class frmPersonalSetting : Formium
    {
        /// <summary>
        /// Holds components owned by the form; Dispose releases it only when it has been assigned.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Stores one named property from the page and persists it at once on the calling thread.
        /// Any failure is caught and logged, including unparsable JSON or a missing key, so the
        /// page gets no reply in that case.
        /// </summary>
        private void fom_SetPropertyValue(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                var obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (obj == null) return;

                // A missing "paramname" key makes ToString throw, and the catch below logs it, so
                // nothing is saved.
                string paramname = obj["paramname"].ToString();
                object paramvalue = obj["paramvalue"];

                // ChatListTimeout is bounded before saving: 3000 becomes 720, 2880 stays 2880, and
                // values at or below 2880 pass through unchanged.
                if (string.Compare(paramname, "ChatListTimeout") == 0)
                {
                    int tipind = Code.Common.CheckData.Check_Int(paramvalue);
                    int stipind = (tipind > 2880) ? 720 : tipind;
                    // The bounded value is written directly and also replaces paramvalue, so
                    // UpdatePropertyValue stores the same number rather than the raw input.
                    WCClient.Properties.Settings.Default.ChatListTimeout = stipind;
                    paramvalue = stipind;
                }
                Code.Common.CheckData.UpdatePropertyValue(paramname, paramvalue);
                // Save runs after UpdatePropertyValue so that change is persisted together with
                // any ChatListTimeout assignment.
                WCClient.Properties.Settings.Default.Save();
                // Builds a script from two localized fragments around the current user id and runs
                // it in the page, the same script RefreshUserSetting runs.
                ExecuteJavascript(GetLocalizedText(31618) + GetCurrentUserId() + GetLocalizedText(8204));
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log(GetLocalizedText(31690) + ex.ToString());
            }

        }

        /// <summary>
        /// Lets the user pick a reminder sound for the slot given by "num", copies it into
        /// Code.Config.CustomSoundDir and records the copied path in settings. It then reports the
        /// slot and path back to the page. Cancelling the dialog leaves everything unchanged.
        /// </summary>
        private void fomOpenFileDialog(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                int tipind = 0;

                var obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (obj == null) return;
                tipind = Code.Common.CheckData.Check_Int(obj["num"]);

                // ShowDialog is modal, so this handler blocks until the user closes the dialog.
                var filedialog = new OpenFileDialog();
                filedialog.Filter = GetFileDialogFilter();
                var rs = filedialog.ShowDialog();
                var filepath = "";
                if (rs != DialogResult.OK) return;
                filepath = filedialog.FileName;

                FileInfo fi = new FileInfo(filepath);
                // FileInfo.Length is in bytes, so Sound_Size_Max is compared as a byte count; an
                // oversized file triggers a page script built around GetCurrentUserKey and nothing
                // is copied.
                if (fi.Length > WCClient.Code.Config.Sound_Size_Max)
                {
                    ExecuteJavascript(GetLocalizedText(31762) + GetCurrentUserKey() + GetLocalizedText(8204));
                    return;
                }

                string tipfile;

                // Slot numbers outside 0 to 3 fall back to the case 0 file name, e.g. num 7 writes
                // Msg.wav.
                switch (tipind)
                {
                    case 0: { tipfile = System.IO.Path.Combine(Code.Config.CustomSoundDir, "Msg.wav"); } break;
                    case 1: { tipfile = System.IO.Path.Combine(Code.Config.CustomSoundDir, "Visitor.wav"); } break;
                    case 2: { tipfile = System.IO.Path.Combine(Code.Config.CustomSoundDir, "Chat.wav"); } break;
                    case 3: { tipfile = System.IO.Path.Combine(Code.Config.CustomSoundDir, "Wait.wav"); } break;
                    default: { tipfile = System.IO.Path.Combine(Code.Config.CustomSoundDir, "Msg.wav"); } break;
                }
                // Overwrite is true, so a later pick for the same slot replaces the earlier file
                // under the same name.
                File.Copy(filepath, tipfile, true);

                var paramlist = new Newtonsoft.Json.Linq.JObject();
                paramlist.Add("num", tipind);
                paramlist.Add(GetLocalizedText(31890), tipfile);

                var settinglist = new Dictionary<string, object>();
                string settingname;
                // Setting names are chosen by their own switch; any num outside 0 to 3 again uses
                // the case 0 entry, "tipsoundChat".
                switch (tipind)
                {
                    case 0: settingname = "tipsoundChat"; break;
                    case 1: settingname = "tipsoundMsg"; break;
                    case 2: settingname = "tipsoundVisitor"; break;
                    case 3: settingname = "tipsoundWaiting"; break;
                    default: settingname = "tipsoundChat"; break;
                }
                settinglist.Add(settingname, tipfile);
                Code.Config.UpdateSettings(settinglist);

                // Sends the slot number and stored path as compact JSON, wrapped in two localized
                // script fragments.
                ExecuteJavascript(GetLocalizedText(32050) + JsonConvert.SerializeObject(paramlist, Formatting.None) + GetLocalizedText(702));
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log(GetLocalizedText(32122) + ex.ToString());
            }
        }

        /// <summary>
        /// Plays the sound currently configured for a reminder kind. "num" is cast straight to
        /// Code.RemindKind, so the integer must match that enum's numbering. If the resolved file
        /// does not exist, nothing plays and no error is reported.
        /// </summary>
        private void fom_PlaySound(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                var obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (obj == null) return;

                int tipind = Code.Common.CheckData.Check_Int(obj["num"]);
                string soundfile = Code.Config.GetSoundFile((Code.RemindKind)tipind);
                if (File.Exists(soundfile))
                {
                    Code.Common.SoundPlayer.PlaySoundFile(soundfile);
                }
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log(GetLocalizedText(32196) + ex.ToString());
            }
        }

        /// <summary>
        /// For request URLs that start with a localized prefix, it maps the URL onto a file under
        /// CacheVoiceDir and registers that file in Chromium.WebResources. It then lets the request
        /// proceed.
        /// </summary>
        private void RequestHandler_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                var url = e.Request.Url;
                // The ContainsKey check means each URL is registered at most once; later requests
                // for it skip the disk lookup.
                if (url.StartsWith(GetLocalizedText(32258)) && !this.Chromium.WebResources.ContainsKey(url))
                {
                    // The local name is the URL with a localized fragment removed; what remains is
                    // treated as a path relative to CacheVoiceDir.
                    var localfile = Path.Combine(Code.Config.CacheVoiceDir, url.Replace(GetLocalizedText(13358), ""));
                    // Both checks must pass: the resolved path has to stay within CacheVoiceDir,
                    // so segments such as ".." that climb out are ignored, and the file must
                    // exist.
                    if (IsInsideFolder(Code.Config.CacheVoiceDir, localfile) && File.Exists(localfile))
                    {
                        var resource = this.Chromium.GetLocalFile(Path.Combine(Code.Config.CacheVoiceDir, localfile));
                        if (resource != null)
                        {
                            this.Chromium.WebResources.Add(url, resource);
                        }
                    }
                }
                // Continue(true) runs whether or not a resource was added, so unmatched URLs load
                // normally.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log(GetLocalizedText(13490) + ex.ToString());
            }
        }

        /// <summary>
        /// Tests whether path resolves to a location under baseDir, ignoring case. A trailing
        /// separator is appended to the root so that a sibling such as "Cache2" does not match
        /// "Cache". Both values go through GetFullPath, so "." and ".." are resolved before
        /// comparing. An empty or null baseDir means the current directory, and any exception from
        /// an invalid path yields false.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            try
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        //代理设置
        private void fom_SetProxySetting(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Only the JSON parse happens on the calling thread. Storing the five proxy fields and
            // Save run on an asynchronously invoked delegate, and the page refresh is marshalled
            // back with BeginInvoke. Values pass through Check_Int or Check_String before
            // assignment.
            try
            {
                var obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (obj == null) return;

                new System.Action(() =>
                {
                    try
                    {
                        Properties.Settings.Default.UseProxy = Code.Common.CheckData.Check_Int(obj["UseProxy"]);
                        Properties.Settings.Default.ProxyAddress = Code.Common.CheckData.Check_String(obj["ProxyServerIP"]);
                        Properties.Settings.Default.ProxyPort = Code.Common.CheckData.Check_Int(obj["ProxyServerPort"]);
                        Properties.Settings.Default.ProxyUsername = Code.Common.CheckData.Check_String(obj["UserName"]);
                        Properties.Settings.Default.ProxyPassword = Code.Common.CheckData.Check_String(obj["UserPassword"]);
                        Properties.Settings.Default.Save();

                        // BeginInvoke needs a window handle, so the refresh is skipped if the form
                        // was never shown or has already been disposed.
                        if (!this.IsHandleCreated || this.IsDisposed) return;
                        this.BeginInvoke(new System.Action(RefreshUserSetting));
                    }
                    catch (Exception ex)
                    {
                        Code.Common.LogHelper.Log(GetLocalizedText(32326) + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log(GetLocalizedText(32326) + ex.ToString());
            }
        }

        /// <summary>
        /// Saves one named setting through Code.Config.UpdateSetting on an asynchronously invoked
        /// delegate, then refreshes on the UI thread. For "ScreenShortCut" the text is first parsed
        /// by Check_ShortCut into modifier and key codes. If parsing succeeds, the stored value is
        /// "mod" + localized separator + "key"; an empty value or a failed parse stores the text as
        /// received.
        /// </summary>
        void fom_SetSettingInfo(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                var obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (obj == null) return;

                new System.Action(() =>
                {
                    try
                    {
                        var paramname = obj["paramname"].ToString();
                        var paramvalue = obj["paramvalue"].ToString();

                        if (string.Compare(paramname, "ScreenShortCut") == 0)
                        {
                            int mod = 0;
                            int key = 0;
                            if (!string.IsNullOrEmpty(paramvalue))
                            {
                                bool r = Code.Common.CheckData.Check_ShortCut(paramvalue, ref mod, ref key);
                                if (r)
                                {
                                    paramvalue = mod + GetLocalizedText(21354) + key;
                                }
                            }
                        }

                        Code.Config.UpdateSetting(paramname, paramvalue);

                        if (!this.IsHandleCreated || this.IsDisposed) return;
                        // UI-thread work: refresh the page and, for a shortcut change, re-register
                        // the screenshot hotkey on open forms. Code.AppGlobal.SettingUpdate is
                        // always raised last.
                        this.BeginInvoke(new System.Action(() =>
                        {
                            ExecuteJavascript(GetLocalizedText(31618) + GetCurrentUserId() + GetLocalizedText(8204));
                            if (string.Compare(paramname, "ScreenShortCut") == 0)
                            {
                                var Formlist = System.Windows.Forms.Application.OpenForms;
                                // Forms are matched by Name against a localized string; every
                                // match is cast to frmMain and has HotKeyScreenShot_Reg(false)
                                // called on it.
                                for (int i = 0; i < Formlist.Count; i++)
                                {
                                    if (Formlist[i].Name == GetLocalizedText(26978))
                                    {
                                        frmMain frm = Formlist[i] as frmMain;
                                        frm.HotKeyScreenShot_Reg(false);
                                    }
                                }
                            }
                            Code.AppGlobal.SettingUpdate(null, null);
                        }));
                    }
                    catch (Exception ex)
                    {
                        Code.Common.LogHelper.Log(GetLocalizedText(32394) + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log(GetLocalizedText(32394) + ex.ToString());
            }
        }

        /// <summary>
        /// Opens developer tools for the form itself; WndProc opens them through this.Chromium
        /// instead.
        /// </summary>
        private void fom_ShowDevTools(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.ShowDevTools(null);
        }

        /// <summary>
        /// Saves a batch of settings sent as a JSON array of {paramname, paramvalue} objects, using
        /// one Code.Config.UpdateSettings call. The batch is all or nothing. A repeated paramname
        /// makes Dictionary.Add throw, and an element that is not an object fails the cast; either
        /// way it is logged and nothing is saved. An empty array calls UpdateSettings with an empty
        /// dictionary.
        /// </summary>
        private void fom_ModifySettingInfo(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                var res = JsonConvert.DeserializeObject<JArray>(e.Arguments[0].ToString());
                if (res == null) return;

                new System.Action(() =>
                {
                    try
                    {
                        Dictionary<string, object> paramlist = new Dictionary<string, object>();
                        foreach (JToken tok in res)
                        {
                            JObject jObject = (JObject)tok;
                            // paramvalue is kept as a JToken rather than a string, so
                            // UpdateSettings receives the JSON value with its type.
                            paramlist.Add(jObject["paramname"].ToString(), jObject["paramvalue"]);
                        }
                        Code.Config.UpdateSettings(paramlist);
                        if (this.IsHandleCreated && !this.IsDisposed)
                            this.BeginInvoke(new System.Action(RefreshUserSettingAndNotify));
                    }
                    catch (Exception ex)
                    {
                        Code.Common.LogHelper.Log(GetLocalizedText(32326) + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log(GetLocalizedText(32326) + ex.ToString());
            }
        }

        /// <summary>
        /// Re-runs the page's user-setting script; used as a BeginInvoke target so it runs on the
        /// UI thread.
        /// </summary>
        private void RefreshUserSetting()
        {
            ExecuteJavascript(GetLocalizedText(31618) + GetCurrentUserId() + GetLocalizedText(8204));
        }

        /// <summary>
        /// Same refresh as RefreshUserSetting, followed by raising Code.AppGlobal.SettingUpdate
        /// with null sender and arguments.
        /// </summary>
        private void RefreshUserSettingAndNotify()
        {
            ExecuteJavascript(GetLocalizedText(31618) + GetCurrentUserId() + GetLocalizedText(8204));
            Code.AppGlobal.SettingUpdate(null, null);
        }

        /// <summary>
        /// Attached in Frmnittializecomponent; when Code.AppGlobal.DevToolsEnabled() is true, the
        /// form is passed to WindowMessage.pA236lFeZAuo16aZG0.qDF7mjcEHE.
        /// </summary>
        private void Frm_Load(object sender, EventArgs e)
        {
            if (Code.AppGlobal.DevToolsEnabled())
            {
                WindowMessage.pA236lFeZAuo16aZG0.qDF7mjcEHE(this);
            }
        }

        /// <summary>
        /// Runs when a page load ends and sends the page a full snapshot of current settings as one
        /// JSON object. Keys match those the handlers read back, e.g. "ProxyServerIP" here and in
        /// fom_SetProxySetting both map to ProxyAddress. Values come from Code.Config.UserSetting,
        /// Properties.Settings.Default and Code.Config.
        /// </summary>
        private void Handle_ChilTabReady(object sender, CfxOnLoadEndEventArgs args)
        {
            try
            {
                var paramlist = new Newtonsoft.Json.Linq.JObject();

                paramlist.Add("AccountPermission", Code.PermissionHelper.GetAccountPermissionString(Code.Config.AccountPermission));
                paramlist.Add("AutoRun", Code.Config.UserSetting.AutoRun);
                paramlist.Add("AutoLogin", Code.Config.UserSetting.AutoLogin);
                paramlist.Add("MainTopMost", Code.Config.UserSetting.MainTopMost);
                paramlist.Add("FastReplyQuoteWay", Code.Config.UserSetting.FastReplyQuoteWay);
                paramlist.Add("FastReplyInitState", Code.Config.UserSetting.FastReplyInitState);
                paramlist.Add("FastReplyDbClickSend", Code.Config.UserSetting.FastReplyDbClickSend);
                paramlist.Add("ShowMainShortCut", Code.Config.UserSetting.ShowMainShortCut);
                // The stored shortcut is converted with HotKeyString so the page shows readable
                // text instead of the stored code form.
                paramlist.Add("ScreenShortCut", Code.Common.CheckData.HotKeyString(Code.Config.UserSetting.ScreenShortCut));
                paramlist.Add("SendShortCut", Code.Config.UserSetting.SendShortCut);
                paramlist.Add("DefaultTranslateLng", Code.Config.UserSetting.DefaultTranslateLng);
                paramlist.Add("TranslateVMsg", Code.Config.UserSetting.TranslateVMsg);
                paramlist.Add("TranslateVLng", Code.Config.UserSetting.TranslateVLng);
                paramlist.Add("TranslateOMsg", Code.Config.UserSetting.TranslateOMsg);
                paramlist.Add("TranslateOLng", Code.Config.UserSetting.TranslateOLng);
                paramlist.Add("Language", Properties.Settings.Default.Language);

                paramlist.Add("NewChatRemind", Code.Config.UserSetting.NewChatRemind);
                paramlist.Add("NewChatTip", Code.Config.UserSetting.NewChatTip);
                paramlist.Add("NewChatSound", Code.Config.UserSetting.NewChatSound);
                // Each tipsound entry is resolved through GetSoundFile for its RemindKind, so the
                // page sees the effective file for each reminder kind.
                paramlist.Add("tipsoundChat", Code.Config.GetSoundFile(Code.RemindKind.NewChat));
                paramlist.Add("NewChatPop", Code.Config.UserSetting.NewChatPop);
                paramlist.Add("NewMsgRemind", Code.Config.UserSetting.NewMsgRemind);
                paramlist.Add("NewMsgTip", Code.Config.UserSetting.NewMsgTip);
                paramlist.Add("NewMsgSound", Code.Config.UserSetting.NewMsgSound);
                paramlist.Add("tipsoundMsg", Code.Config.GetSoundFile(Code.RemindKind.NewMsg));
                paramlist.Add("NewMsgPop", Code.Config.UserSetting.NewMsgPop);
                paramlist.Add("UnreadMsgTip", Code.Config.UserSetting.UnreadMsgTip);
                paramlist.Add("NewVisitorRemind", Code.Config.UserSetting.NewVisitorRemind);
                paramlist.Add("NewVisitorTip", Code.Config.UserSetting.NewVisitorTip);
                paramlist.Add("NewVisitorSound", Code.Config.UserSetting.NewVisitorSound);
                paramlist.Add("tipsoundVisitor", Code.Config.GetSoundFile(Code.RemindKind.NewVisitor));
                paramlist.Add("NewVisitorPop", Code.Config.UserSetting.NewVisitorPop);
                paramlist.Add("NewWaitRemind", Code.Config.UserSetting.NewWaitRemind);
                paramlist.Add("NewWaitTip", Code.Config.UserSetting.NewWaitTip);
                paramlist.Add("NewWaitSound", Code.Config.UserSetting.NewWaitSound);
                paramlist.Add("tipsoundWaiting", Code.Config.GetSoundFile(Code.RemindKind.NewWait));
                paramlist.Add("NewWaitPop", Code.Config.UserSetting.NewWaitPop);

                //聊天列表
                paramlist.Add("ChatListStyle", Properties.Settings.Default.ChatListStyle);
                paramlist.Add("ChatListAutoClear", Properties.Settings.Default.ChatListAutoClear);
                paramlist.Add("ChatListTimeout", Properties.Settings.Default.ChatListTimeout);
                paramlist.Add("ChatListKeep", Properties.Settings.Default.ChatListKeep);
                paramlist.Add("LoadChatList", Properties.Settings.Default.LoadChatList);
                paramlist.Add("ChatListOrder", Properties.Settings.Default.ChatListOrder);

                paramlist.Add("TurnoffWaiting", Code.Config.UserSetting.TurnoffWaiting);
                paramlist.Add("WaitingRemindEnabled", Code.Config.UserSetting.WaitingRemindEnabled);
                paramlist.Add("WaitingRemindTimeout", Code.Config.UserSetting.WaitingRemindTimeout);

                //代理设置
                paramlist.Add("UseProxy", Properties.Settings.Default.UseProxy);
                paramlist.Add("ProxyServerIP", Properties.Settings.Default.ProxyAddress);
                paramlist.Add("ProxyServerPort", Properties.Settings.Default.ProxyPort);
                paramlist.Add("UserName", Properties.Settings.Default.ProxyUsername);
                paramlist.Add("UserPassword", Properties.Settings.Default.ProxyPassword);
                paramlist.Add("UserDomain", Properties.Settings.Default.ProxyDomain);

                paramlist.Add("MiYunBind", Code.Config.MiYunBind);
                paramlist.Add("WeChatSyncChatlist", Code.Config.UserSetting.WeChatSyncChatlist);
                paramlist.Add("WeChatShieldGroupMsg", Code.Config.UserSetting.WeChatShieldGroupMsg);
                paramlist.Add("WeChatShieldBrandMsg", Code.Config.UserSetting.WeChatShieldBrandMsg);
                paramlist.Add("WeChatNetCompatible", Code.Config.UserSetting.WeChatNetCompatible);
                paramlist.Add("WeChatAutoAcceptFriend", Code.Config.UserSetting.WeChatAutoAcceptFriend);

                paramlist.Add("DisplayInputState", Properties.Settings.Default.DisplayInputState);
                paramlist.Add("AutoSynchHistory", Properties.Settings.Default.AutoSynchHistory);

                // The snapshot is serialized without indentation and inserted between two
                // localized script fragments as a single call.
                ExecuteJavascript(GetLocalizedText(33686) + JsonConvert.SerializeObject(paramlist, Formatting.None) + GetLocalizedText(702));
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log(GetLocalizedText(33752) + ex.ToString());
            }
        }

        /// <summary>
        /// Sets the form's size, scaling, title, name and centered start position, and registers
        /// Frm_Load. SuspendLayout and ResumeLayout(false) bracket the changes so layout is not
        /// recalculated after each one.
        /// </summary>
        private void Frmnittializecomponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(676, 490);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = GetLocalizedText(33838);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = GetLocalizedText(33878);
            this.Load += new System.EventHandler(this.Frm_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Base processing runs first so normal message handling is unchanged. Developer tools open
        /// only when both Msg and WParam equal the constants on WindowMessage.pA236lFeZAuo16aZG0.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WindowMessage.pA236lFeZAuo16aZG0.F1N73Nkk16)
            {
                if ((int)m.WParam == WindowMessage.pA236lFeZAuo16aZG0.Dgv7bhAi3j)
                {
                    this.Chromium.ShowDevTools(null);
                }
            }
        }

        /// <summary>
        /// Releases components when disposing from managed code, then lets the base Formium clean
        /// up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Every script fragment, log prefix, form name and title in this class is fetched by
        /// numeric id here; a lookup result that is not a string makes the cast throw.
        /// </summary>
        internal static string GetLocalizedText(int id)
        {
            return (string)Helpers.CacheKeyBuilder.DSxib30Tiuu(id);
        }

        /// <summary>
        /// Returns the user id inserted into the page's refresh script.
        /// </summary>
        internal static string GetCurrentUserId()
        {
            return (string)vt8GGg77CnG5VY2j2L.BkWjmihiHD6XdZBDbY.zOodcoqQFq();
        }

        /// <summary>
        /// Returns the value inserted into the oversized-file script in fomOpenFileDialog.
        /// </summary>
        internal static string GetCurrentUserKey()
        {
            return (string)SessionStore.gfNwqOOKSLnSKFoWTT.uRfrMua7O6();
        }

        /// <summary>
        /// Supplies the filter string for the sound-file OpenFileDialog.
        /// </summary>
        internal static string GetFileDialogFilter()
        {
            return (string)SessionStore.gfNwqOOKSLnSKFoWTT.gvTrCiaWqg();
        }
    }
}
