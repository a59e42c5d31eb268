/*
 * Runs the main window's startup and routes app events to its user interface. On load, the window
 * is maximized, the operator's login status is shown as a tray icon, the title and tray text are
 * set, and then the service handlers are registered. Registration creates the sync object once and
 * subscribes form methods to EventHub events. It also starts two timers, wires and starts the
 * TelsaRenWXClient when bound, may launch an update check and a guide, and finally starts
 * background work. Most handlers pass event data to the embedded browser by building a JavaScript
 * call string, and each EventHub handler reports its own failures through SysError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Net;
using Net.HtmlUI;
using System.Threading;
using WCClient.Code.WeiXin;
using Net.Component;
using System.Media;
using WCClient.Code.Models.MsgContent;
using Net.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code;
using WCClient.Controls;
using WCClient.Code.Models;
using WCClient.Code.Helper;
using ICSharpCode.SharpZipLib.Zip;
using System.Web;
using System.Xml;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using WCClient.Code.WeiXin.MsgContent;
using WCClient.Code.EaseApi;
using System.Web.UI.WebControls;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        private void OnFormLoad(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Maximized;
            RefreshOperatorStatus();
            Text = string.Format(Localization.MainTitleFormat, Localization.AppName, WCClient.Code.Config.AccountID, WCClient.Code.Config.OperatorName);
            string trayText = string.Format(Localization.TrayTitleFormat, Localization.AppName, WCClient.Code.Config.AccountID, WCClient.Code.Config.OperatorName);
            // NotifyIcon.Text throws on text over 63 characters in .NET Framework, so longer text
            // is cut. For example, a 70-character title keeps only its first 63 characters.
            notifyIcon.Text = trayText.Length > 63 ? trayText.Substring(0, 63) : trayText;
            // Runs after the title and tray text are set. Any failure inside registration is
            // caught there, so loading still completes.
            RegisterServiceHandlers();
        }

        private void RefreshOperatorStatus()
        {
            UpdateOperatorStatusMenu();
        }

        private void UpdateOperatorStatusMenu()
        {
            try
            {
                // The stored login status is cast straight to the enum. A value matching no named
                // member falls to the default branch and shows the online icon.
                EnumOperatorStatus op = (EnumOperatorStatus)WCClient.Code.Config.LoginStatus;

                switch (op)
                {
                    case EnumOperatorStatus.online:
                        notifyIcon.Icon = WCClient.Properties.Resources.IconOnline;
                        break;
                    case EnumOperatorStatus.busy:
                        notifyIcon.Icon = WCClient.Properties.Resources.IconBusy;
                        break;
                    case EnumOperatorStatus.leave:
                        notifyIcon.Icon = WCClient.Properties.Resources.IconLeave;
                        break;
                    case EnumOperatorStatus.offline:
                        notifyIcon.Icon = WCClient.Properties.Resources.IconOffline;
                        break;
                    case EnumOperatorStatus.hide:
                        notifyIcon.Icon = WCClient.Properties.Resources.IconHide;
                        break;
                    default:
                        notifyIcon.Icon = WCClient.Properties.Resources.IconOnline;
                        break;
                }

                // Passes the numeric status into the page script so the web view matches the tray
                // icon.
                ExecuteJavascript(string.Concat(GetString(19576), (int)op, GetString(19626)));
            }
            catch (Exception ex)
            {
                SysError(string.Format(GetString(19634), ex.ToString()));
            }
        }

        private void RegisterServiceHandlers()
        {
            try
            {
                // The null check creates the SynchData instance and attaches its two handlers only
                // once, even if registration runs again.
                if (synchData == null)
                {
                    synchData = new SynchData();
                    synchData.SynchDataSuccess += new OnSynchDataSuccessHandler(OnSynchDataSuccess);
                    synchData.SynchDataError += new OnSynchDataErrorHandler(OnSynchDataError);
                }

                trayMenuItem1.Text = Localization.TrayMenuItem1Text;
                trayMenuItem2.Text = Localization.TrayMenuItem2Text;
                trayMenuItem3.Text = Localization.TrayMenuItem3Text;
                trayMenuItem4.Text = Localization.TrayMenuItem4Text;
                trayMenuItem5.Text = Localization.TrayMenuItem5Text;

                ScheduleChatListInit();
                RefreshOnUiThread();

                // A finished chat sync starts task B and a finished contact sync starts task A.
                // These are attached before AppRuntime.Initialize, so completions raised during
                // initialization are not missed.
                EventHub.ChatSynchCompleted += new SynchCompletedHandler(StartBackgroundTaskB);
                EventHub.ContactSynchCompleted += new SynchCompletedHandler(StartBackgroundTaskA);

                AppRuntime.Initialize();
                InitializeExtras();
                // The shutdown flag is cleared only after runtime and extras are initialized.
                SysShutDown = false;

                EventHub.NetworkError += new NetworkErrorHandler(OnNetworkError);
                EventHub.UntreatedNotifyUpdated += new UntreatedNotifyHandler(OnUntreatedNotifyUpdated);
                EventHub.UntreatedNotifyReceived += new UntreatedNotifyHandler(OnUntreatedNotifyReceived);
                EventHub.UnreadNotify += new UnreadNotifyHandler(OnUnreadNotify);
                EventHub.DisplayTip += new DisplayTipHandler(ShowDisplayTip);
                EventHub.SettingUpdate += new SettingUpdateHandler(OnSettingUpdated);
                EventHub.IgnoreAllUnread += new IgnoreAllUnreadHandler(OnIgnoreAllUnread);
                EventHub.SelectVisitorChat += new SelectVisitorChatHandler(OnVisitorChatSelected);
                EventHub.TranslateCompleted += new TranslateCompletedHandler(OnTranslateCompleted);

                // 120000 ms is a refresh every two minutes. The start timer below fires every 500
                // ms.
                refreshTimer.Interval = 120000;
                refreshTimer.Start();

                startTimer.Interval = 500;
                startTimer.Start();

                // The client is only wired when the bind flag is set. All its handlers are
                // attached before Initialize and Start, so events raised while starting reach the
                // form.
                if (WCClient.Code.Config.TelsaRenBind)
                {
                    TelsaRenWXClient.Instance.LoginFail += new OnTelsaRenLoginFailHandler(InvokeUiRefresh);
                    TelsaRenWXClient.Instance.LoginSuccess += new OnTelsaRenLoginSuccessHandler(InvokeOnUiThread);
                    TelsaRenWXClient.Instance.ContactUpdate += new OnTelsaRenContactUpdateHandler(OnContactUpdate);
                    TelsaRenWXClient.Instance.Logout += new OnTelsaRenLogoutHandler(InvokeJavaScript);
                    TelsaRenWXClient.Instance.MsgSent += new OnTelsaRenMsgSentEventHandler(OnMsgSent);
                    TelsaRenWXClient.Instance.MsgRecved += new OnTelsaRenMsgRecvedEventHandler(OnMsgRecved);
                    TelsaRenWXClient.Instance.MsgSentResult += new OnTelsaRenMsgSentResultEventHandler(OnMsgSentResult);
                    TelsaRenWXClient.Instance.WXSync += new OnTelsaRenWXSyncEventHandler(OnWXSync);
                    TelsaRenWXClient.Instance.ChatListUpdate += new OnTelsaRenChatListUpdateHandler(ApplyChatlistSyncSetting);
                    TelsaRenWXClient.Instance.WXOffline += new OnTelsaRenWXOfflineHandler(OnWXOffline);
                    TelsaRenWXClient.Instance.ChatUpdate += new OnTelsaRenChatUpdateEventHandler(SendUserInfo);
                    TelsaRenWXClient.Initialize();
                    TelsaRenWXClient.Instance.Start();
                    Logger.Instance.Info(GetString(19684));
                }

                if (WCClient.Code.Config.UserSetting.AutoUpdate == 1)
                {
                    // Marked as a background thread so the update check does not keep the process
                    // alive on exit.
                    Thread updateThread = new Thread(new ThreadStart(CheckUpdate));
                    updateThread.IsBackground = true;
                    updateThread.Start();
                }

                HotKeyScreenShot_Reg(false);

                bool showGuide;
                // The guide is considered only when the configured language matches one specific
                // value. Any other language skips it without checking the guide version.
                if (string.Compare(WCClient.Code.Config.Language, GetString(17406)) != 0)
                {
                    showGuide = false;
                }
                else
                {
                    showGuide = GuideHelper.NeedShow(WCClient.Code.Config.GuideVersion);
                }

                if (showGuide)
                {
                    ShowGuide();
                }

                // Last step, so the background work starts only after every handler and timer
                // above is in place.
                StartBackgroundWork();
            }
            catch (Exception ex)
            {
                SysError(string.Format(GetString(19732), ex.ToString()));
            }
        }

        private void OnTranslateCompleted(object translated)
        {
            try
            {
                // The context carries the form and the message across to the UI thread for
                // ShowTranslation.
                MessageContext context = new MessageContext();
                context.Owner = this;

                if (translated == null)
                {
                    return;
                }

                // The as cast turns any object that is not a MessageItem into null, which the next
                // check rejects along with empty translations.
                context.msg = translated as MessageItem;

                if (context.msg == null || string.IsNullOrEmpty(context.msg.TranslateContent))
                {
                    return;
                }

                // The translation is written to the message cache before the window check, so it
                // is stored even when the form can no longer show it.
                MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object> { { GetString(19774), context.msg.TranslateContent } }, string.Concat(GetString(19796), context.msg.MsgID, GetString(584)));

                // Invoke throws when the handle is not yet created or is disposed, so those cases
                // stop here.
                if (!IsHandleCreated || IsDisposed)
                {
                    return;
                }

                // Invoke is synchronous: the thread raising the event waits until the translation
                // is shown.
                Invoke(new Action(context.ShowTranslation));
            }
            catch (Exception ex)
            {
                SysError(string.Format(GetString(19814), ex.ToString()));
            }
        }

        private void OnVisitorChatSelected(string chatId)
        {
            try
            {
                ToggleVisibility(false);
                // The chat id is spliced directly into the script text between two fixed fragments
                // and run in a named frame.
                Chromium.Browser.GetFrame(GetString(18698)).ExecuteJavascript(string.Concat(GetString(19904), chatId, GetString(8204)));
            }
            catch (Exception ex)
            {
                SysError(string.Format(GetString(19952), ex.ToString()));
            }
        }

        private void OnIgnoreAllUnread()
        {
            try
            {
                Chromium.Browser.GetFrame(GetString(18698)).ExecuteJavascript(GetString(20044));
            }
            catch (Exception ex)
            {
                SysError(string.Format(GetString(20102), ex.ToString()));
            }
        }

        private void OnSettingUpdated(string key, object value)
        {
            try
            {
                JObject data = new JObject();

                if (!string.IsNullOrEmpty(key))
                {
                    // JToken.FromObject rejects null, so a null value is sent as JSON null
                    // instead. For example, key "x" with value 5 gives {"x":5}.
                    data.Add(key, value == null ? null : JToken.FromObject(value));
                }
                else
                {
                    // An empty or null key means the whole UserSetting object is sent under one
                    // fixed key.
                    data.Add(GetString(20178), JToken.FromObject(WCClient.Code.Config.UserSetting));
                }

                // Formatting.None keeps the JSON on one line, so it fits inline in the script
                // call.
                ExecuteJavascript(string.Concat(GetString(20204), data.ToString(Newtonsoft.Json.Formatting.None), GetString(702)));
            }
            catch (Exception ex)
            {
                SysError(string.Format(GetString(20250), ex.ToString()));
            }
        }

        private void OnUnreadNotify(int unreadCount)
        {
            try
            {
                ExecuteJavascript(string.Concat(GetString(20322), unreadCount, GetString(702)));
            }
            catch (Exception ex)
            {
                SysError(string.Format(GetString(20372), ex.ToString()));
            }
        }

        private void OnUntreatedNotifyReceived(int count, int latestCreateTime)
        {
            try
            {
                // The count and latest creation time are joined into one script call through the
                // object array overload, because there are five parts to concatenate.
                Chromium.Browser.GetFrame(GetString(18658)).ExecuteJavascript(string.Concat(new object[] { GetString(20442), count, GetString(646), latestCreateTime, GetString(702) }));
            }
            catch (Exception ex)
            {
                SysError(string.Format(GetString(20486), ex.ToString()));
            }
        }

        private void OnUntreatedNotifyUpdated(int count, int latestCreateTime)
        {
            try
            {
                Chromium.Browser.GetFrame(GetString(18658)).ExecuteJavascript(string.Concat(GetString(20566), count, GetString(702)));
            }
            catch (Exception ex)
            {
                SysError(string.Format(GetString(20610), ex.ToString()));
            }
        }

        private void ShowDisplayTip(string tip, bool isSuccess)
        {
            try
            {
                // Success and failure tips use different script wrappers around the same tip text.
                if (isSuccess)
                {
                    ExecuteJavascript(string.Concat(GetString(20690), tip, GetString(20740)));
                }
                else
                {
                    ExecuteJavascript(string.Concat(GetString(20752), tip, GetString(8204)));
                }
            }
            catch (Exception ex)
            {
                SysError(string.Format(GetString(20798), ex.ToString()));
            }
        }

        private void StartBackgroundWork()
        {
            // Delegate BeginInvoke runs SynchronizeState on a thread-pool thread and returns at
            // once. No callback is given and EndInvoke is not called here.
            new Action(SynchronizeState).BeginInvoke(null, null);
        }

        private void OnNetworkError(int errorCode, string errorMessage)
        {
            try
            {
                // The balloon is requested for 3000 ms and always uses the fixed network-error
                // text with a warning icon.
                int timeout = 3000;
                string title = (string)Localization.AppName;
                notifyIcon.ShowBalloonTip(timeout, title, Localization.NetworkErrorTip, ToolTipIcon.Warning);
            }
            catch (Exception ex)
            {
                SysError(string.Format(GetString(20864), ex.ToString()));
            }
        }
    }
}
