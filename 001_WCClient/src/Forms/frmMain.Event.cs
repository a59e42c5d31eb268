/*
 * Main-window behaviour for a Chromium-hosted form (Formium). Loading the form sets up its chrome
 * and calls InitMainForm, which attaches sync, notification and client event handlers, starts
 * timers and queues the page load. The remaining methods are those handlers: each turns a backend
 * event into a JavaScript call on the page or one of its frames, or into a tray icon, balloon or
 * notification. Every handler catches its own exceptions and writes them to the log, so a failing
 * callback never reaches its caller.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ChromeUI;
using WCClient.Code.WeiXin;
using WCClient.Code.Models;
using WCClient.Code;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using System.Threading;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.ComponentModel.Design;
using WCClient.Resources.dialog;
using System.Media;
using WCClient.Resources.VideoPlayer;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib.Zip;


namespace WCClient.Forms
{
    /// <summary>
    /// 主页面
    /// </summary>
    public partial class frmMain : Formium
    {
        private void frmMain_Load(object sender, EventArgs e)
        {
            // Maximizing and setting the tray icon come before InitMainForm, so the window and
            // tray already show the operator's state while the rest is wired up.
            SetWindowState(this, FormWindowState.Maximized);
            RefreshOperatorStatus();
            SetFormText(this, FormatText(GetTitleFormat(), GetProductName(), (object)WCClient.Code.Config.AccountID, WCClient.Code.Config.OperatorName));
            SetNotifyIconText(notifyIcon, FormatText(GetTrayTextFormat(), GetProductName(), (object)WCClient.Code.Config.AccountID, WCClient.Code.Config.OperatorName));
            InitMainForm();
        }

        private void RefreshOperatorStatus()
        {
            UpdateStatusIcon();
        }

        /// <summary>
        /// Picks the tray icon from Config.LoginStatus and then passes the same status, as an
        /// integer, to page script so the web UI matches the tray.
        /// </summary>
        private void UpdateStatusIcon()
        {
            try
            {
                WCClient.Code.EnumOperatorStatus status = (WCClient.Code.EnumOperatorStatus)WCClient.Code.Config.LoginStatus;

                // Any LoginStatus value that is not one of the five listed enum members falls
                // through to the online icon.
                if (status == WCClient.Code.EnumOperatorStatus.online)
                    SetNotifyIconImage(notifyIcon, GetOnlineIcon());
                else if (status == WCClient.Code.EnumOperatorStatus.busy)
                    SetNotifyIconImage(notifyIcon, GetBusyIcon());
                else if (status == WCClient.Code.EnumOperatorStatus.leave)
                    SetNotifyIconImage(notifyIcon, GetLeaveIcon());
                else if (status == WCClient.Code.EnumOperatorStatus.offline)
                    SetNotifyIconImage(notifyIcon, GetOfflineIcon());
                else if (status == WCClient.Code.EnumOperatorStatus.hide)
                    SetNotifyIconImage(notifyIcon, GetHideIcon());
                else
                    SetNotifyIconImage(notifyIcon, GetOnlineIcon());

                RunScript(this, ConcatObjects(GetString(19576), (object)(int)status, GetString(19626)));
            }
            catch (Exception ex)
            {
                WriteLog(ConcatTwo(GetString(19634), ex.ToString()));
            }
        }

        private void InitMainForm()
        {
            try
            {
                // synchData is created and subscribed only when it is still null, so a second call
                // to InitMainForm reuses it and does not attach its success and error handlers
                // twice.
                bool isNewSynch = synchData == null;
                if (isNewSynch)
                {
                    synchData = new SynchData();
                    AddSynchDataSuccessHandler(synchData, new WCClient.Code.OnSynchDataSuccessHandler(OnSynchDataSuccess));
                    AddSynchDataErrorHandler(synchData, new WCClient.Code.OnSynchDataErrorHandler(OnSynchDataError));
                }

                SetItemText(trayItemOpen, GetOpenItemText());
                SetItemText(trayItemStatus, GetStatusItemText());
                SetItemText(trayItemAccount, GetAccountItemText());
                SetItemText(trayItemSettings, GetSettingsItemText());
                SetItemText(trayItemExit, GetExitItemText());

                // The tray item texts are set before InitTrayMenu builds the menu from those
                // items.
                InitTrayMenu();
                LoadChatData();

                // The completion handlers are set before StartMessageSynch so the first sync
                // result has somewhere to go.
                SetSynchCompletedHandler(new WCClient.Code.SynchCompletedHandler(OnSynchCompleted));
                SetMessageSynchCompletedHandler(new WCClient.Code.SynchCompletedHandler(OnMessageSynchCompleted));
                StartMessageSynch();
                InitShortcuts();

                SysShutDown = false;

                SetNetworkErrorHandler(new WCClient.Code.NetworkErrorHandler(OnNetworkError));
                SetUntreatedCountHandler(new WCClient.Code.UntreatedNotifyHandler(OnUntreatedCount));
                SetUntreatedNotifyHandler(new WCClient.Code.UntreatedNotifyHandler(OnUntreatedNotify));
                SetUnreadNotifyHandler(new WCClient.Code.UnreadNotifyHandler(OnUnreadNotify));
                SetDisplayTipHandler(new WCClient.Code.DisplayTipHandler(DisplayTip));
                SetSettingUpdateHandler(new WCClient.Code.SettingUpdateHandler(OnSettingUpdated));
                SetIgnoreAllUnreadHandler(new WCClient.Code.IgnoreAllUnreadHandler(IgnoreAllUnread));
                SetSelectVisitorChatHandler(new WCClient.Code.SelectVisitorChatHandler(SelectVisitorChat));
                SetTranslateCompletedHandler(new WCClient.Code.TranslateCompletedHandler(NotifyNewMessage));

                // checkTimer runs every 120000 ms (two minutes); statusTimer runs every 500 ms.
                SetTimerInterval(checkTimer, 120000);
                StartTimer(checkTimer);
                SetTimerInterval(statusTimer, 500);
                StartTimer(statusTimer);

                // The TelsaRen client is used only when Config.TelsaRenBind is set. All its event
                // handlers are attached before StartClient so events raised as soon as it starts
                // are not lost.
                if (WCClient.Code.Config.TelsaRenBind)
                {
                    AddLoginFailHandler(GetClient(), new WCClient.Code.WeiXin.OnTelsaRenLoginFailHandler(OnLoginFail));
                    AddLoginSuccessHandler(GetClient(), new WCClient.Code.WeiXin.OnTelsaRenLoginSuccessHandler(OnLoginSuccess));
                    AddContactUpdateHandler(GetClient(), new WCClient.Code.WeiXin.OnTelsaRenContactUpdateHandler(OnContactUpdate));
                    AddLogoutHandler(GetClient(), new WCClient.Code.WeiXin.OnTelsaRenLogoutHandler(OnLogout));
                    AddMsgSentHandler(GetClient(), new WCClient.Code.WeiXin.OnTelsaRenMsgSentEventHandler(OnMsgSent));
                    AddMsgRecvedHandler(GetClient(), new WCClient.Code.WeiXin.OnTelsaRenMsgRecvedEventHandler(OnMsgRecved));
                    AddMsgSentResultHandler(GetClient(), new WCClient.Code.WeiXin.OnTelsaRenMsgSentResultEventHandler(OnMsgSentResult));
                    AddWXSyncHandler(GetClient(), new WCClient.Code.WeiXin.OnTelsaRenWXSyncEventHandler(OnWXSync));
                    AddChatListUpdateHandler(GetClient(), new WCClient.Code.WeiXin.OnTelsaRenChatListUpdateHandler(OnChatListUpdate));
                    AddWXOfflineHandler(GetClient(), new WCClient.Code.WeiXin.OnTelsaRenWXOfflineHandler(OnWXOffline));
                    AddChatUpdateHandler(GetClient(), new WCClient.Code.WeiXin.OnTelsaRenChatUpdateEventHandler(OnChatUpdate));

                    InitChatEngine();
                    StartClient(GetClient());
                    RegisterHostObject(GetHostObject(), GetString(19684));
                }

                if (WCClient.Code.Config.UserSetting.AutoUpdate == 1)
                {
                    // The update check runs on its own background thread so it does not block the
                    // UI and does not keep the process alive when the form exits.
                    Thread updateThread = new Thread(new ThreadStart(CheckUpdate));
                    SetThreadBackground(updateThread, true);
                    StartThread(updateThread);
                }

                HotKeyScreenShot_Reg(false);

                // The guide appears only when the edition name compares equal (0) to the given
                // string and the guide flag parses as true.
                if (CompareText(GetEditionName(), GetString(17406)) == 0 && ParseFlag(GetGuideFlag()))
                    ShowGuide();

                // Page initialisation is queued asynchronously as the last step, after every
                // handler is in place.
                StartPageLoad();
            }
            catch (Exception ex)
            {
                WriteLog(ConcatTwo(GetString(19732), ex.ToString()));
            }
        }

        /// <summary>
        /// Handler for completed translations. Every message with a non-empty user ticket is
        /// written to the message cache; the user is alerted only in some cases.
        /// </summary>
        private void NotifyNewMessage(object s)
        {
            try
            {
                MessageItem msg = null;
                if (s == null)
                    return;

                msg = s as MessageItem;

                // Anything that is not a MessageItem, or has no user ticket, is ignored, because
                // the ticket is both the cache key and the notification target.
                if (msg == null || IsNullOrEmpty(GetUserTicket(msg)))
                    return;

                MessageCacheManager.UpdateCacheModel<WCClient.Code.Models.MessageItem>(new System.Collections.Generic.Dictionary<string, object>() { { (string)GetString(19774), GetUserTicket(msg) } }, (string)ConcatThree(GetString(19796), SerializeObject(msg), GetString(584)));

                // The tray alert fires only when the window is visible but not active. A hidden
                // window or one the user is already looking at gets no alert, but the cache update
                // above still happens.
                if (!IsFormVisible(this) || IsFormActive(this))
                    return;

                // The notification is run through InvokeOnForm because this callback may arrive on
                // a thread other than the form's.
                InvokeOnForm(this, new Action(delegate ()
                {
                    NotifyManager.GetInstanse(notifyIcon).NotifyNewMessage(GetUserTicket(msg));
                }));
            }
            catch (Exception ex)
            {
                WriteLog(ConcatTwo(GetString(19814), ex.ToString()));
            }
        }

        private void SelectVisitorChat(string account)
        {
            try
            {
                // The side panel is closed before the chat is selected in the frame.
                ToggleSidePanel(false);

                // The account is escaped before it is placed inside the script literal, so quotes
                // or HTML characters in it cannot break the generated JavaScript.
                RunFrameScript(GetFrame(GetFrames(GetBrowser(this)), GetString(18698)), ConcatThree(GetString(19904), EscapeScriptText(account), GetString(8204)));
            }
            catch (Exception ex)
            {
                WriteLog(ConcatTwo(GetString(19952), ex.ToString()));
            }
        }

        private void IgnoreAllUnread()
        {
            try
            {
                RunFrameScript(GetFrame(GetFrames(GetBrowser(this)), GetString(18698)), GetString(20044));
            }
            catch (Exception ex)
            {
                WriteLog(ConcatTwo(GetString(20102), ex.ToString()));
            }
        }

        /// <summary>
        /// With a key, only that one property is sent, and a null value becomes JSON null. With an
        /// empty key, the whole Config.UserSetting object is sent under a fixed property name
        /// instead.
        /// </summary>
        private void OnSettingUpdated(string key, object value)
        {
            try
            {
                JObject setting = new JObject();

                if (!IsNullOrEmpty(key))
                    AddProperty(setting, key, value == null ? null : ToJToken(value));
                else
                    AddProperty(setting, GetString(20178), ToJToken(WCClient.Code.Config.UserSetting));

                // Formatting.None keeps the JSON on one line so it can sit directly inside the
                // script call.
                RunScript(this, ConcatThree(GetString(20204), ToJsonString(setting, Formatting.None), GetString(702)));
            }
            catch (Exception ex)
            {
                WriteLog(ConcatTwo(GetString(20250), ex.ToString()));
            }
        }

        private void OnUnreadNotify(int unreadCount)
        {
            try
            {
                RunScript(this, ConcatObjects(GetString(20322), (object)unreadCount, GetString(702)));
            }
            catch (Exception ex)
            {
                WriteLog(ConcatTwo(GetString(20372), ex.ToString()));
            }
        }

        private void OnUntreatedNotify(int msgCount, int interval)
        {
            try
            {
                // Passes both the message count and the interval to the frame script, as two
                // comma-joined arguments.
                RunFrameScript(GetFrame(GetFrames(GetBrowser(this)), GetString(18658)), ConcatArray(new object[] { GetString(20442), msgCount, GetString(646), interval, GetString(702) }));

            }
            catch (Exception ex)
            {
                WriteLog(ConcatTwo(GetString(20486), ex.ToString()));
            }
        }

        /// <summary>
        /// Unlike OnUntreatedNotify, this sends only msgCount; the interval parameter is not used.
        /// </summary>
        private void OnUntreatedCount(int msgCount, int interval)
        {
            try
            {
                RunFrameScript(GetFrame(GetFrames(GetBrowser(this)), GetString(18658)), ConcatObjects(GetString(20566), (object)msgCount, GetString(702)));

            }
            catch (Exception ex)
            {
                WriteLog(ConcatTwo(GetString(20610), ex.ToString()));
            }
        }

        private void DisplayTip(string tip, bool show)
        {
            try
            {
                // Showing and hiding call different script prefixes, but the tip text is escaped
                // the same way in both.
                if (show)
                    RunScript(this, ConcatThree(GetString(20690), EscapeScriptText(tip), GetString(20740)));
                else
                    RunScript(this, ConcatThree(GetString(20752), EscapeScriptText(tip), GetString(8204)));
            }
            catch (Exception ex)
            {
                WriteLog(ConcatTwo(GetString(20798), ex.ToString()));
            }
        }

        private void StartPageLoad()
        {
            BeginInvokeAction(new Action(InitPage), null, null);
        }

        /// <summary>
        /// Returns the body of a JSON string literal, ready to be placed between quotes in script.
        /// JsonConvert.ToString quotes and escapes the text, with EscapeHtml also escaping
        /// HTML-sensitive characters such as &lt;, &gt; and &amp;, and Substring strips the
        /// surrounding quotes. For example, a"b becomes "a\"b" and then a\"b. Null or empty input
        /// is returned unchanged.
        /// </summary>
        private static string EscapeScriptText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            string quoted = JsonConvert.ToString(text, '"', StringEscapeHandling.EscapeHtml);
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        /// errorCode and message are not used; the user always sees the same warning balloon for
        /// 3000 ms, titled with the product name.
        /// </summary>
        private void OnNetworkError(int errorCode, string message)
        {
            try
            {
                int timeout = 3000;
                string title = (string)GetProductName();

                ShowBalloonTip(notifyIcon, timeout, title, GetNetworkErrorText(), ToolTipIcon.Warning);
            }
            catch (Exception ex)
            {
                WriteLog(ConcatTwo(GetString(20864), ex.ToString()));
            }
        }
    }

}
