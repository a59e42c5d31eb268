/*
 * Hosts an HTML settings page in an embedded Chromium browser and exposes .NET callbacks on the
 * page's JavaScript global object. When the page finishes loading, current values from
 * Config.UserSetting, Config.GetSoundFile and Properties.Settings.Default are packed into one JSON
 * object and passed to the page's initData function. Each callback parses a JSON argument from the
 * page, then persists it through Config.UpdateSettings, Config.UpdateSetting or
 * Properties.Settings.Default.Save, and finally runs a confirmation script in the page. Most
 * writers do the saving on a thread-pool delegate and marshal the script call back to the UI
 * thread with BeginInvoke. Requests under one fixed URL prefix are answered from files in
 * Config.CacheVoiceDir.
 */
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using Net.HtmlUI;
using App.SystemMenu;

namespace WCClient.Forms
{
    public partial class frmPersonalSetting : Formium
    {
        /// <summary>
        /// Designer container released in Dispose; it stays null unless components are added to it.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// The order matters: the page is loaded and every handler is attached inside the
        /// constructor, so all of them are in place before the form is shown and any load-end event
        /// arrives.
        /// </summary>
        public frmPersonalSetting()
        {
            // The page location is held in the string table and resolved by id, like every other
            // resource-based string in this form.
            LoadPage(this, GetStringResource(30796));
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = AppSettingsHost.IconProvider.GetWindowIcon();
            InitializeComponent();
            // Each AddFunction binds a JavaScript-callable name, read from the string table, to a
            // handler; the page passes its data as the first element of the event's Arguments,
            // which every handler below reads as a JSON string.
            this.Chromium.GlobalObject.AddFunction(GetStringResource(30920)).Execute += Commonsettings;
            this.Chromium.GlobalObject.AddFunction(GetStringResource(13656)).Execute += ShowDevTools;
            this.Chromium.GlobalObject.AddFunction(GetStringResource(30948)).Execute += ShortCutSetting;
            this.Chromium.GlobalObject.AddFunction(GetStringResource(30970)).Execute += Chatliststyle;
            this.Chromium.GlobalObject.AddFunction(GetStringResource(31008)).Execute += Chatlistclear;
            this.Chromium.GlobalObject.AddFunction(GetStringResource(31054)).Execute += Chatlisttimeout;
            this.Chromium.GlobalObject.AddFunction(GetStringResource(31090)).Execute += Chatlistload;
            this.Chromium.GlobalObject.AddFunction(GetStringResource(31126)).Execute += AutoSynchHistory;
            this.Chromium.GlobalObject.AddFunction(GetStringResource(31170)).Execute += ProxyIP;
            this.Chromium.GlobalObject.AddFunction(GetStringResource(31192)).Execute += Soundstring;
            this.Chromium.GlobalObject.AddFunction(GetStringResource(31214)).Execute += SelectSoundFile;
            // initData is a page function, so it can only be called once the page has loaded;
            // doing the snapshot here also gives it the values stored at the moment the page
            // opens.
            this.LoadHandler.OnLoadEnd += delegate(object sender, CfxOnLoadEndEventArgs e)
            {
                try
                {
                    // Keys are partly literals and partly string-table lookups and must match the
                    // page's names exactly; enum settings are cast to int so the page receives
                    // numbers. JObject.Add throws on a duplicate key, which would skip initData
                    // entirely and only log the error.
                    JObject data = new JObject();
                    data.Add("AutoRunState", (int)Config.UserSetting.AutoRun);
                    data.Add("AutoLogin", (int)Config.UserSetting.AutoLogin);
                    data.Add("mainTopmostState", (int)Config.UserSetting.MainTopMost);
                    data.Add(GetStringResource(32456), (int)Config.UserSetting.FastReplyQuoteWay);
                    data.Add("FastReplyInitState", (int)Config.UserSetting.FastReplyInitState);
                    data.Add("ShowMainShortCut", Config.UserSetting.ShowMainShortCut);
                    // The screenshot hotkey is stored in a modifiers-plus-key form (see
                    // ShortCutSetting) and converted to display text by HotKeyString before it
                    // reaches the page.
                    data.Add("ScreenShortCut", Common.CheckData.HotKeyString(Config.UserSetting.ScreenShortCut));
                    data.Add("SendShortCut", (int)Config.UserSetting.SendShortCut);
                    data.Add("DefaultTranslateLng", Config.UserSetting.DefaultTranslateLng);
                    data.Add(GetStringResource(32644), (int)Config.UserSetting.NewChatRemind);
                    data.Add(GetStringResource(32674), (int)Config.UserSetting.NewChatTip);
                    data.Add("NewChatSoundState", (int)Config.UserSetting.NewChatSound);
                    // Sound paths come from the same Config.GetSoundFile lookup that Soundstring
                    // plays from, so after a custom file is chosen the page shows the copied path.
                    data.Add("selectedSoundPath", Config.GetSoundFile(RemindKind.NewChat));
                    data.Add("NewChatPopState", (int)Config.UserSetting.NewChatPop);
                    data.Add(GetStringResource(32750), (int)Config.UserSetting.NewMsgRemind);
                    data.Add(GetStringResource(32778), (int)Config.UserSetting.NewMsgTip);
                    data.Add("NewMsgSoundState", (int)Config.UserSetting.NewMsgSound);
                    data.Add("newmsgSoundPath", Config.GetSoundFile(RemindKind.NewMsg));
                    data.Add("NewMsgPopState", (int)Config.UserSetting.NewMsgPop);
                    data.Add("UnreadMsgTip", (int)Config.UserSetting.UnreadMsgTip);
                    data.Add("NewVisitorRemindState", (int)Config.UserSetting.NewVisitorRemind);
                    data.Add(GetStringResource(32912), (int)Config.UserSetting.NewVisitorTip);
                    data.Add("NewVisitorSoundState", (int)Config.UserSetting.NewVisitorSound);
                    data.Add(GetStringResource(31460), Config.GetSoundFile(RemindKind.NewVisitor));
                    data.Add("NewVisitorPopState", (int)Config.UserSetting.NewVisitorPop);
                    data.Add("NewWaitRemindState", (int)Config.UserSetting.NewWaitRemind);
                    data.Add(GetStringResource(33036), (int)Config.UserSetting.NewWaitTip);
                    data.Add(GetStringResource(33060), (int)Config.UserSetting.NewWaitSound);
                    data.Add(GetStringResource(31424), Config.GetSoundFile(RemindKind.NewWait));
                    data.Add("NewWaitPopState", (int)Config.UserSetting.NewWaitPop);
                    // The chat-list values are read from Properties.Settings.Default rather than
                    // Config.UserSetting, because that is where Chatliststyle, Chatlistclear,
                    // Chatlisttimeout and Chatlistload write them.
                    data.Add(GetStringResource(3908), Properties.Settings.Default.ChatListStyle);
                    data.Add(GetStringResource(4124), Properties.Settings.Default.ChatListAutoClear);
                    data.Add(GetStringResource(4162), Properties.Settings.Default.ChatListTimeout);
                    data.Add(GetStringResource(4196), Properties.Settings.Default.ChatListKeep);
                    data.Add("LoadChatList", Properties.Settings.Default.LoadChatList);
                    data.Add("turnoffWaitingState", (int)Config.UserSetting.TurnoffWaiting);
                    data.Add("WaitingRemindEnabled", Config.UserSetting.WaitingRemindEnabled);
                    data.Add("WaitingRemindTimeout", (int)Config.UserSetting.WaitingRemindTimeout);
                    // The proxy values are read from the same application settings that ProxyIP
                    // overwrites.
                    data.Add(GetStringResource(3938), Properties.Settings.Default.UseProxy);
                    data.Add("ProxyAddress", Properties.Settings.Default.ProxyAddress);
                    data.Add("ProxyPort", Properties.Settings.Default.ProxyPort);
                    data.Add("ProxyUsername", Properties.Settings.Default.ProxyUsername);
                    data.Add("ProxyPassword", Properties.Settings.Default.ProxyPassword);
                    data.Add("ProxyDomain", Properties.Settings.Default.ProxyDomain);
                    data.Add("MiYunEnabled", Config.MiYunBind);
                    data.Add("WeChatSyncChatlistState", (int)Config.UserSetting.WeChatSyncChatlist);
                    data.Add("WeChatShieldGroupMsg", (int)Config.UserSetting.WeChatShieldGroupMsg);
                    data.Add("WeChatShieldBrandMsgState", (int)Config.UserSetting.WeChatShieldBrandMsg);
                    data.Add(GetStringResource(33240), (int)Config.UserSetting.WeChatNetCompatible);
                    data.Add(GetStringResource(33282), (int)Config.UserSetting.WeChatAutoAcceptFriend);
                    data.Add("AutoSynchHistory", Properties.Settings.Default.AutoSynchHistory);

                    // Formatting.None produces single-line JSON, so the whole snapshot becomes one
                    // JavaScript call of the form initData({...}); a JSON object is a valid
                    // JavaScript literal.
                    this.ExecuteJavascript("initData(" + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + ")");
                }
                catch (Exception ex)
                {
                    // Any failure while building the snapshot is only logged, and the page then
                    // receives no initData call.
                    LogHelper.Log(GetStringResource(33396) + ex.ToString());
                }
            };
            // For URLs under the fixed prefix that are not yet registered, the remainder of the
            // URL is mapped to a file under Config.CacheVoiceDir and registered in WebResources,
            // so the browser serves that local file instead of going to the network.
            this.RequestHandler.OnBeforeResourceLoad += delegate(Object sender, CfxOnBeforeResourceLoadEventArgs args)
            {
                try
                {
                    Boolean andriodMode = args.Request.Url.StartsWith("http://client.example");
                    // The ContainsKey check keeps repeated requests for the same URL from calling
                    // Add twice, which would throw on the existing key.
                    if (andriodMode && !this.Chromium.WebResources.ContainsKey(args.Request.Url))
                    {
                        // TrimStart is needed because Path.Combine returns its second argument
                        // unchanged when that argument is rooted; for example, prefix + "/a/b"
                        // leaves "a/b", giving CacheVoiceDir\a/b instead of just "/a/b".
                        String resPath = Path.Combine(Config.CacheVoiceDir, args.Request.Url.Replace("http://client.example", "").TrimStart('/'));
                        if (File.Exists(resPath))
                        {
                            WebResource wr = this.Chromium.GetLocalFile(Path.Combine(Config.CacheVoiceDir, resPath));
                            // GetLocalFile can return null, and only a non-null resource is
                            // registered.
                            if (wr != null)
                            {
                                this.Chromium.WebResources.Add(args.Request.Url, wr);
                            }
                        }
                    }
                    // Continue(true) lets every request go on whether or not a local resource was
                    // registered; the call is skipped only when an earlier step throws.
                    args.Callback.Continue(true);
                }
                catch (Exception ex)
                {
                    LogHelper.Log(GetStringResource(14040) + ex.ToString());
                }
            };
            // Context-menu building and command handling are shared through CustomMenuHandler's
            // static handlers.
            this.Chromium.ContextMenuHandler.OnBeforeContextMenu += CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu;
            this.Chromium.ContextMenuHandler.OnContextMenuCommand += CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand;
            // In CEF's drag handler, returning true from OnDragEnter cancels the drag, so nothing
            // dragged from outside can be dropped onto the page.
            this.DragHandler.OnDragEnter += new CfxOnDragEnterEventHandler(delegate(object sender, CfxOnDragEnterEventArgs args)
            {
                args.SetReturnValue(true);
            });
        }

        /// <summary>
        /// 选择文件
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private void SelectSoundFile(object a, CfrV8HandlerExecuteEventArgs b)
        {
            // The page sends {action}; the chosen file is size-checked, then copied over a fixed
            // per-kind .wav name in Config.CustomSoundDir. The new path is saved under the same
            // key initData uses, and GetSoundFileCallback reports {action, file} back to the page.
            try
            {
                // An empty Arguments list or invalid JSON throws here and ends in the log below.
                Newtonsoft.Json.Linq.JObject playInfo = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(b.Arguments[0].ToString());
                if (playInfo == null) return;
                int kind = Common.CheckData.Check_Int(playInfo["action"]);

                OpenFileDialog openFD = new OpenFileDialog();
                // The dialog filter string comes from DialogProvider.AccountService.dGAwWaslIV.
                openFD.Filter = DialogProvider.AccountService.dGAwWaslIV();
                // Cancelling the dialog leaves both the files and the settings unchanged.
                if (openFD.ShowDialog() != DialogResult.OK) return;
                string file = openFD.FileName;

                FileInfo fi = new FileInfo(file);

                // FileInfo.Length is in bytes; a file above Config.Sound_Size_Max is not copied,
                // and the page shows the message returned by mdkwdk2Sgw instead.
                if (fi.Length > Config.Sound_Size_Max)
                {
                    ExecuteJavascript("MessageModal(\'" + DialogProvider.AccountService.mdkwdk2Sgw() + "\',false)");
                    return;
                }

                String sound = null;
                // An unrecognised kind falls back to the new-chat name; for example, action 99
                // overwrites newchatsound.wav.
                switch (kind)
                {
                    case (int)RemindKind.NewChat:
                        sound = "newchatsound";
                        break;
                    case (int)RemindKind.NewMsg:
                        sound = "newmsgsound";
                        break;
                    case (int)RemindKind.NewVisitor:
                        sound = "newvisitorsound";
                        break;
                    case (int)RemindKind.NewWait:
                        sound = "newwaitsound";
                        break;
                    default:
                        sound = "newchatsound";
                        break;
                }

                // The target name depends only on the kind and always ends in .wav, whatever the
                // source extension; picking a second file for the same kind replaces the first.
                String target = Path.Combine(Config.CustomSoundDir, sound + ".wav");
                // overwrite is true, so an existing custom sound is replaced without a prompt.
                File.Copy(file, target, true);

                Newtonsoft.Json.Linq.JObject data = new Newtonsoft.Json.Linq.JObject();
                data.Add("action", kind);
                data.Add("file", target);

                Dictionary<string, object> soundSettings = new Dictionary<string, object>();
                String soundKey = null;
                // These keys mirror the initData keys for each kind, including the two taken from
                // the string table, so the stored path is what the page shows on its next load;
                // the default again maps to new chat.
                switch (kind)
                {
                    case (int)RemindKind.NewChat:
                        soundKey = "selectedSoundPath";
                        break;
                    case (int)RemindKind.NewMsg:
                        soundKey = "newmsgSoundPath";
                        break;
                    case (int)RemindKind.NewVisitor:
                        soundKey = GetStringResource(31460);
                        break;
                    case (int)RemindKind.NewWait:
                        soundKey = GetStringResource(31424);
                        break;
                    default:
                        soundKey = "selectedSoundPath";
                        break;
                }
                soundSettings.Add(soundKey, target);
                Config.UpdateSettings(soundSettings);

                // Unlike most handlers here, this one runs entirely on the calling thread, so the
                // callback script is issued directly.
                this.ExecuteJavascript("GetSoundFileCallback(" + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + ")");
            }
            catch (Exception ex)
            {

                // Any failure, such as a missing CustomSoundDir or a locked target file, is
                // logged, and the page receives no callback.
                LogHelper.Log("自定义音频失败过程" + ex.ToString());
            }
        }

        private void Soundstring(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {


                // The page sends {action}, whose value is turned into an int and cast straight to
                // RemindKind to look up the configured sound.
                JObject playInfo = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(b.Arguments[0].ToString());
                if (playInfo == null) return;
                int kind = Common.CheckData.Check_Int(playInfo["action"]);
                
                String file = Config.GetSoundFile((RemindKind)kind);

                // Nothing is played, and nothing is reported, when no path is configured or the
                // file no longer exists.
                if (!String.IsNullOrEmpty(file) && File.Exists(file)) Common.SoundPlayer.PlaySoundFile(file);

            }
            catch (Exception ex)
            {
                LogHelper.Log("起动音频失败"+ex.ToString());
            }

        }

        /// <summary>
        /// 通用设置
        /// </summary>
        /// 
        private void Commonsettings(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                // The argument is a JSON array of {paramname, paramvalue} objects; only the
                // parsing happens on the calling thread.
                JArray paramlist = JsonConvert.DeserializeObject<JArray>(b.Arguments[0].ToString());
                if (paramlist == null) return;

                // Action.BeginInvoke runs the delegate on a thread-pool thread, so the save does
                // not block the browser callback; this delegate's own try block catches errors
                // raised inside it.
                new System.Action(delegate
                {
                    try
                    {
                        Dictionary<string, object> Commonsettings = new Dictionary<string, object>();
                        // The values are passed on as JTokens. A repeated paramname makes
                        // Dictionary.Add throw, and then nothing from the batch is saved; an item
                        // missing paramname throws on ToString.
                        foreach (JObject item in paramlist)
                        {
                            Commonsettings.Add(item["paramname"].ToString(), item["paramvalue"]);
                        }

                        Config.UpdateSettings(Commonsettings);

                        // The form may be closed while the save runs; BeginInvoke on a control
                        // with no handle or a disposed control throws, so the notification is
                        // skipped in that case.
                        if (this.IsHandleCreated && !this.IsDisposed)
                        {
                            // ExecuteJavascript is marshalled back to the UI thread.
                            this.BeginInvoke(new System.Action(delegate
                            {
                                this.ExecuteJavascript(GetStringResource(31894) + AppContextProvider.RuntimeHelper.ASsGqCsYWT() + "',false)");
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(GetStringResource(32204) + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetStringResource(32204) + ex.ToString());
            }
        }

        /// <summary>
        /// 聊天列表设置
        /// </summary>
        private void Chatliststyle(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                Newtonsoft.Json.Linq.JObject playInfo = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(e.Arguments[0].ToString());
                if (playInfo == null) return;
                // The page's property name is read from the string table; the value is saved to
                // the same setting that initData sends to the page.
                int chatliststyle = Common.CheckData.Check_Int(playInfo[GetStringResource(19026)]);

                new System.Action(delegate
                {
                    try
                    {
                        // Save runs on the pool thread; the page is notified only after it has
                        // returned.
                        Properties.Settings.Default.ChatListStyle = chatliststyle;
                        Properties.Settings.Default.Save();
                        if (this.IsHandleCreated && !this.IsDisposed)
                        {
                            this.BeginInvoke(new System.Action(delegate
                            {
                                this.ExecuteJavascript(GetStringResource(31894) + AppContextProvider.RuntimeHelper.ASsGqCsYWT() + "',false)");
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(GetStringResource(32272) + ex.ToString());
                    }
                }).BeginInvoke(null, null);

            }
            catch (Exception ex)
            {
                LogHelper.Log(GetStringResource(32272) + ex.ToString());
            }
        }

        private void Chatlistclear(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                Newtonsoft.Json.Linq.JObject playInfo = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(b.Arguments[0].ToString());
                if (playInfo == null) return;
                // The page sends {paramname, paramvalue}; a missing paramname throws
                // NullReferenceException here, which the outer catch logs.
                String paramname = playInfo["paramname"].ToString();
                int paramvalue = Common.CheckData.Check_Int(playInfo["paramvalue"]);

                new System.Action(delegate
                {
                    try
                    {
                        // Only two names are recognised. Any other name changes nothing, but Save
                        // still runs and the page still gets the confirmation.
                        if (String.Compare(paramname, "ChatListAutoClear") == 0)
                        {
                            Properties.Settings.Default.ChatListAutoClear = paramvalue;
                        }
                        if (String.Compare(paramname, "ChatListTimeout") == 0)
                        {
                            // The value is in minutes (per the original "min" note). Anything
                            // above 2880 (two days) is replaced by 720 (twelve hours), not capped
                            // at 2880: 3000 becomes 720, and 2880 is kept. Smaller values,
                            // including zero or negative ones, are stored as sent.
                            Properties.Settings.Default.ChatListTimeout = paramvalue > 2880 ? 720 : paramvalue;//min
                        }

                        Properties.Settings.Default.Save();
                        if (this.IsHandleCreated && !this.IsDisposed)
                        {
                            this.BeginInvoke(new System.Action(delegate
                            {
                                this.ExecuteJavascript(GetStringResource(31894) + AppContextProvider.RuntimeHelper.ASsGqCsYWT() + "',false)");
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(GetStringResource(32118) + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {

                LogHelper.Log(GetStringResource(32118) + ex.ToString());
            }
        }

        private void Chatlisttimeout(object a, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                Newtonsoft.Json.Linq.JObject playInfo = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(e.Arguments[0].ToString());
                if (playInfo == null) return;
                String paramname = playInfo["paramname"].ToString();
                int paramvalue = Common.CheckData.Check_Int(playInfo["paramvalue"]);

                new System.Action(delegate
                {
                    try
                    {
                        // Despite the handler's name, the only setting it writes is ChatListKeep,
                        // and only when paramname matches exactly.
                        if (String.Compare(paramname, "ChatListKeep") == 0)
                        {
                            Properties.Settings.Default.ChatListKeep = paramvalue;
                        }

                        Properties.Settings.Default.Save();
                        if (this.IsHandleCreated && !this.IsDisposed)
                        {
                            this.BeginInvoke(new System.Action(delegate
                            {
                                this.ExecuteJavascript(GetStringResource(31894) + AppContextProvider.RuntimeHelper.ASsGqCsYWT() + "',false)");
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(GetStringResource(31966) + ex.ToString());
                    }
                }).BeginInvoke(null, null);

            }
            catch (Exception ex)
            {


                LogHelper.Log(GetStringResource(31966) + ex.ToString());
            }
        }

        private void Chatlistload(object a, CfrV8HandlerExecuteEventArgs b)
        {

            try
            {

                Newtonsoft.Json.Linq.JObject playInfo = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(b.Arguments[0].ToString());
                if (playInfo == null) return;
                String paramname = playInfo["paramname"].ToString();
                int paramvalue = Common.CheckData.Check_Int(playInfo["paramvalue"]);

                new System.Action(delegate
                {
                    try
                    {
                        // String.Compare with no options is case-sensitive, so "loadchatlist"
                        // would not match and only Save plus the confirmation would run.
                        Boolean bswitch = String.Compare(paramname, "LoadChatList") == 0;

                        if (bswitch)
                        {
                            Properties.Settings.Default.LoadChatList = paramvalue;
                        }

                        Properties.Settings.Default.Save();

                        if (this.IsHandleCreated && !this.IsDisposed)
                        {
                            this.BeginInvoke(new System.Action(delegate
                            {
                                this.ExecuteJavascript(GetStringResource(31894) + AppContextProvider.RuntimeHelper.ASsGqCsYWT() + "',false)");
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(GetStringResource(32042) + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetStringResource(32042) + ex.ToString());
            }
        }

        /// <summary>
        /// Unlike its siblings, this handler saves and runs the confirmation script synchronously
        /// on the calling thread, without an IsHandleCreated or IsDisposed check.
        /// </summary>
        private void AutoSynchHistory(object a, CfrV8HandlerExecuteEventArgs b) {

            try
            {
                Newtonsoft.Json.Linq.JObject playInfo = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(b.Arguments[0].ToString());
                if (playInfo == null) return;
                String paramname = playInfo["paramname"].ToString();
                int paramvalue = Common.CheckData.Check_Int(playInfo["paramvalue"]);

                // The setting name to match is read from the string table, not written as a
                // literal.
                if (String.Compare(paramname, GetStringResource(31858)) == 0)
                {
                    Properties.Settings.Default.AutoSynchHistory = paramvalue;
                }
                Properties.Settings.Default.Save();
                this.ExecuteJavascript(GetStringResource(31894) + AppContextProvider.RuntimeHelper.ASsGqCsYWT() + "',false)");
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetStringResource(31966) + ex.ToString());
            }

        }
        private void ProxyIP(object sender, CfrV8HandlerExecuteEventArgs e) { 
         
            try
            {
                Newtonsoft.Json.Linq.JObject playInfo = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(e.Arguments[0].ToString());
                if (playInfo == null) return;

                new System.Action(delegate
                {
                    try
                    {
                        // All five proxy fields are overwritten together from one page object. The
                        // use-proxy flag is read under a string-table key, the same key initData
                        // sends.
                        Properties.Settings.Default.UseProxy = Common.CheckData.Check_Int(playInfo[GetStringResource(3938)]);
                        Properties.Settings.Default.ProxyAddress = CheckData.Check_String(playInfo["ProxyAddress"]);
                        Properties.Settings.Default.ProxyPort = Common.CheckData.Check_Int(playInfo["ProxyPort"]);
                        Properties.Settings.Default.ProxyUsername = CheckData.Check_String(playInfo["ProxyUsername"]);
                        Properties.Settings.Default.ProxyPassword = CheckData.Check_String(playInfo["ProxyPassword"]);
                        Properties.Settings.Default.Save();
                        if (this.IsHandleCreated && !this.IsDisposed)
                        {
                            this.BeginInvoke(new System.Action(delegate
                            {
                                this.ExecuteJavascript(GetStringResource(31894) + AppContextProvider.RuntimeHelper.ASsGqCsYWT() + "',false)");
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(GetStringResource(32204) + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetStringResource(32204) + ex.ToString());
            }
        }

        private void ShortCutSetting(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                Newtonsoft.Json.Linq.JObject playInfo = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(b.Arguments[0].ToString());
                if (playInfo == null) return;

                new System.Action(delegate
                {
                    try
                    {
                        // The value is kept as text because the screenshot shortcut may need
                        // converting before it is stored.
                        String paramname = playInfo["paramname"].ToString();
                        String paramvalue = playInfo["paramvalue"].ToString();

                        if (String.Compare(paramname, "ScreenShortCut") == 0)
                        {
                            int modifiers = 0;
                            int key = 0;
                            // Check_ShortCut fills modifiers and key through ref parameters; if it
                            // succeeds, the value is stored as modifiers, a string-table
                            // separator, then key. Otherwise the raw text from the page is stored
                            // as is.
                            if (!String.IsNullOrEmpty(paramvalue) && Common.CheckData.Check_ShortCut(paramvalue, ref modifiers, ref key))
                            {
                                paramvalue = modifiers + GetStringResource(20800) + key;
                            }
                        }

                        // One key is written through UpdateSetting, so any paramname the page
                        // sends is saved under that name.
                        Config.UpdateSetting(paramname, paramvalue);

                        if (this.IsHandleCreated && !this.IsDisposed)
                        {
                            this.BeginInvoke(new System.Action(delegate
                            {
                                this.ExecuteJavascript(GetStringResource(31894) + AppContextProvider.RuntimeHelper.ASsGqCsYWT() + "',false)");
                                // The main form is looked up only when the screenshot shortcut
                                // changed; other shortcut changes stop after the confirmation.
                                if (String.Compare(paramname, "ScreenShortCut") != 0) return;
                                // Application.OpenForms is walked on the UI thread, inside the
                                // BeginInvoke delegate. Each form whose Name matches string-table
                                // id 26200 is cast to frmMain, and HotKeyScreenShot_Reg(false) is
                                // called on it.
                                for (int i = 0; i < Application.OpenForms.Count; i++)
                                {
                                    if (Application.OpenForms[i].Name == GetStringResource(26200))
                                    {
                                        (Application.OpenForms[i] as frmMain).HotKeyScreenShot_Reg(false);
                                    }
                                }
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(GetStringResource(32350) + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetStringResource(32350) + ex.ToString());
            }
        }

        private void ShowDevTools(object a, CfrV8HandlerExecuteEventArgs b)
        {
            // Page-callable wrapper that opens the browser's developer tools through the base
            // form's ShowDevTools(null).
            this.ShowDevTools(null);
        }

        private void frmPersonalSetting_Load(object sender, EventArgs e)
        {
            // The extra system-menu item is added only when Config.AccountID is one of three
            // hard-coded values; for every other account the menu is left alone.
            if (Config.AccountID == 100000 || Config.AccountID == 100005 || Config.AccountID == 100162)
                SystemMenuHelper.AddMenuItems(this);
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // base.WndProc runs first, so normal system-menu commands are still handled, and only
            // then is the custom item checked.
            base.WndProc(ref m);
            // WM_SYSCOMMAND carrying the custom item's id, added by SystemMenuHelper in the Load
            // handler, opens the developer tools.
            if (m.Msg == SystemMenuHelper.WmSysCommand && (int)m.WParam == SystemMenuHelper.CustomItemId)
            {
                this.Chromium.ShowDevTools(null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only managed components are released when disposing is true; the base class then
            // releases the form and the browser it owns.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup: a fixed 676x490 client area centred on screen, with the form name
        /// and title read from the string table and the Load handler wired up here.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(676, 490);
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = GetStringResource(33482);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = GetStringResource(33522);
            this.Load += new System.EventHandler(this.frmPersonalSetting_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Every resource-based string in this form, including page keys, script fragments and log
        /// prefixes, comes from this lookup by integer id.
        /// </summary>
        private static string GetStringResource(int id)
        {
            return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }
    }
}
