/*
 * Sets up the main window once it loads and then relays background notifications to the embedded
 * Chromium page. The load handler maximizes the window and fills the title and tray text. It then
 * calls Init, which creates the sync helper, subscribes the form to sync, network, message-queue
 * and (optionally) client events, starts two timers, and ends by loading the web page on the UI
 * thread. Most handlers turn an event into a JavaScript call in a browser frame. Every handler
 * catches its own exceptions and writes them to the Formium log, so a failing event never reaches
 * the caller.
 */
using Net.HtmlUI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.COM;
using System.Threading;
using WCClient.Code.WeiXin;
using WCClient.Code.Models;
using WCClient.Code.HotKeyRegister;
using System.Web;
using Newtonsoft.Json.Linq;
using WCClient.Code.Device;
using System.Runtime.CompilerServices;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region 函数
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmMain_Load(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Maximized;
            UpdateDisplay();
            // The title and tray format strings are filled with the app title, the account ID and
            // the operator name, in that order.
            this.Text = string.Format(Resource.Resources.MainFormTitle, Resource.Resources.AppTitle, Config.AccountID, Config.OperatorName);
            trayIcon.Text = string.Format(Resource.Resources.TrayIconText, Resource.Resources.AppTitle, Config.AccountID, Config.OperatorName);
            // Init runs after the title and tray text are set, so a failure inside Init leaves the
            // window labelled but only partly wired.
            Init();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateDisplay()
        {
            // Delegates entirely to UpdateUserStatusDate, which the load handler calls before Init
            // starts any timer.
            UpdateUserStatusDate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Init()
        {
            try
            {
                // SynchData is created and given its success and error handlers only when it is
                // still null. The subscriptions below are added again on each call to Init, and
                // each added subscription fires separately.
                if (SynchData == null)
                {
                    SynchData = new SynchData();
                    SynchData.OnSynchDataSuccess += new OnSynchDataSuccessHandler(SynchData_OnSynchDataSuccess);
                    SynchData.OnSynchDataError += new OnSynchDataErrorHandler(SynchData_OnSynchDataError);
                }
                trayMenuOpen.Text = Resource.Resources.TrayMenuOpen;
                trayMenuStatus.Text = Resource.Resources.TrayMenuStatus;
                trayMenuSetting.Text = Resource.Resources.TrayMenuSetting;
                trayMenuAbout.Text = Resource.Resources.TrayMenuAbout;
                trayMenuExit.Text = Resource.Resources.TrayMenuExit;
                InitControls();
                InitData();
                SynchData.SynchCompleted += new SynchCompletedHandler(frmMain_SynchCompleted);
                SynchData.RecentsSynchCompleted += new SynchCompletedHandler(frmMain_RecentsSynchCompleted);
                MessageCacheManager.Init();
                InitMQApiClient();
                SysShutDown = false;
                NetWork.NetWorkError += new NetworkErrorHandler(NetWork_NetWorkError);
                MQ.OnButtonAttention += new UntreatedNotifyHandler(frmMain_ButtonAttention);
                MQ.OnButtonUpdate += new UntreatedNotifyHandler(frmMain_ButtonUpdate);
                MQ.OnUnreadNotify += new UnreadNotifyHandler(MQ_OnUnreadNotify);
                MQ.OnDisplayTip += new DisplayTipHandler(MQ_OnDisplayTip);
                MQ.OnSettingUpdate += new SettingUpdateHandler(MQ_OnSettingUpdate);
                MQ.OnIgnoreAllUnread += new IgnoreAllUnreadHandler(MQ_OnIgnoreAllUnread);
                MQ.OnSelectVisitorChat += new SelectVisitorChatHandler(MQ_OnSelectVisitorChat);
                MQ.OnTranslateCompleted += new TranslateCompletedHandler(MQ_OnTranslateCompleted);
                // The recents sync timer fires every 120000 ms (two minutes). The status timer
                // fires every 500 ms.
                synchRecentsTimer.Interval = 120000;
                synchRecentsTimer.Start();
                statusTimer.Interval = 500;
                statusTimer.Start();
                // Only when Config.TelsaRenBind is set are handlers attached to the MQApiClient
                // singleton. They are attached before MQApiClient.Init and mc.Start, so events
                // raised once the client starts already reach this form.
                if (Config.TelsaRenBind)
                {
                    MQApiClient mc = MQApiClient.Instance;
                    mc.OnLoginFail += new WeiXin.OnTelsaRenLoginFailHandler(mc_OnLoginFail);
                    mc.OnLoginSuccess += new WeiXin.OnTelsaRenLoginSuccessHandler(mc_OnLoginSuccess);
                    mc.OnContactUpdate += new WeiXin.OnTelsaRenContactUpdateHandler(mc_OnContactUpdate);
                    mc.OnLoginOut += new WeiXin.OnTelsaRenLogoutHandler(OnLogout);
                    mc.OnMsgSent += new WeiXin.OnTelsaRenMsgSentEventHandler(mc_OnMsgSent);
                    mc.OnMsgRecved += new WeiXin.OnTelsaRenMsgRecvedEventHandler(mc_OnMsgRecved);
                    mc.OnMsgSentResult += new WeiXin.OnTelsaRenMsgSentResultEventHandler(mc_OnMsgSentResult);
                    mc.OnWXSync += new WeiXin.OnTelsaRenWXSyncEventHandler(mc_OnWXSync);
                    mc.OnChatListUpdate += new WeiXin.OnTelsaRenChatListUpdateHandler(mc_OnChatListUpdate);
                    mc.OnWXOffline += new WeiXin.OnTelsaRenWXOfflineHandler(mc_OnWXOffline);
                    mc.OnChatUpdate += new WeiXin.OnTelsaRenChatUpdateEventHandler(mc_OnChatUpdate);
                    MQApiClient.Init();
                    mc.Start();
                    MQClient.Instance.Subscribe(DecryptString(19834));
                }
                //检查更新
                if (Config.UserSetting.AutoUpdate == 1)
                {
                    // The update check runs on a background thread, so it does not hold up the
                    // rest of Init. IsBackground also means it will not keep the process alive at
                    // exit.
                    Thread thread = new Thread(new ThreadStart(CheckUpdate));
                    thread.IsBackground = true;
                    thread.Start();
                }
                HotKeyScreenShot_Reg(false);
                // The guide appears only when the edition string matches exactly (ordinal compare
                // returning 0) and Utils.NeedShowGuide accepts the stored guide version.
                if (string.Compare(Config.Edition, DecryptString(17556)) == 0 && Utils.NeedShowGuide(Config.GuideVersion))
                    ShowGuide();
                InitWebPage();
            }
            catch (Exception ex)
            {
                // An exception at any step skips every later step, including InitWebPage. It is
                // only logged, and the form stays open.
                Utils.WriteFormiumLog("初始化数据失败:" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitWebPage()
        {
            // LoadWebPageContent is marshalled through ChangeUIThread with no extra arguments,
            // because page content must be loaded on the UI thread.
            ChangeUIThread(new Action(LoadWebPageContent), null, null);
        }

        #region 业务
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MQ_OnTranslateCompleted(object obj)
        {
            try
            {
                // Nothing happens when the object is null, is not a MessageItem, or has an empty
                // TranslateContent.
                if (obj == null)
                    return;
                MessageItem msg = obj as MessageItem;
                if (msg == null || string.IsNullOrEmpty(msg.TranslateContent))
                    return;
                // The cache is updated before the handle check, so the translation is stored even
                // when the form is already closed or disposed. The key string is built around
                // msg.MsgId.
                MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>() { { DecryptString(19924), msg.TranslateContent } }, DecryptString(19946) + msg.MsgId + DecryptString(584));
                if (!IsHandleCreated || IsDisposed)
                    return;
                // Invoke runs the refresh on the UI thread and blocks the raising thread until it
                // finishes.
                Invoke(new Action(delegate()
                {
                    RefreshTranslatedMessage(msg);
                }));
            }
            catch (Exception ex)
            {
                Utils.WriteFormiumLog(DecryptString(19964) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MQ_OnSelectVisitorChat(string arg)
        {
            try
            {
                // The window is activated first, then the visitor id is escaped with
                // JavaScriptStringEncode so that quotes or backslashes in arg cannot end the
                // script's string literal.
                ActivateWindow(false);
                Chromium.Browser.GetFrame(DecryptString(18848)).ExecuteJavascript(DecryptString(20054) + HttpUtility.JavaScriptStringEncode(arg) + DecryptString(8204));
            }
            catch (Exception ex)
            {
                Utils.WriteFormiumLog(DecryptString(20102) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MQ_OnIgnoreAllUnread()
        {
            try
            {
                // Runs a fixed script with no arguments in the same frame used by
                // MQ_OnSelectVisitorChat.
                Chromium.Browser.GetFrame(DecryptString(18848)).ExecuteJavascript(DecryptString(20194));
            }
            catch (Exception ex)
            {
                Utils.WriteFormiumLog(DecryptString(20252) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MQ_OnSettingUpdate(string key, object value)
        {
            try
            {
                JObject data = new JObject();
                // A non-empty key sends only that setting, and a null value becomes JSON null. For
                // example, key "a" with value 1 gives {"a":1}. An empty or null key sends the
                // whole Config.UserSetting instead.
                if (!string.IsNullOrEmpty(key))
                    data.Add(key, value == null ? null : JToken.FromObject(value));
                else
                    data.Add(DecryptString(20328), JToken.FromObject(Config.UserSetting));
                // Formatting.None produces single-line JSON, which is placed between the two
                // script fragments.
                ExecuteJavascript(DecryptString(20354) + data.ToString(Newtonsoft.Json.Formatting.None) + DecryptString(702));
            }
            catch (Exception ex)
            {
                Utils.WriteFormiumLog(DecryptString(20400) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MQ_OnUnreadNotify(int count)
        {
            try
            {
                // The count is inserted as plain decimal text, for example 3 becomes "3", so it
                // needs no escaping.
                ExecuteJavascript(DecryptString(20472) + count + DecryptString(702));
            }
            catch (Exception ex)
            {
                Utils.WriteFormiumLog(DecryptString(20522) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmMain_ButtonUpdate(int arg1, int arg2)
        {
            try
            {
                // Both numbers are inserted in order, separated by the fragment from
                // DecryptString(646), and run in a different frame from the visitor-chat calls.
                Chromium.Browser.GetFrame(DecryptString(18808)).ExecuteJavascript(DecryptString(20592) + arg1 + DecryptString(646) + arg2 + DecryptString(702));
            }
            catch (Exception ex)
            {
                Utils.WriteFormiumLog(DecryptString(20636) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmMain_ButtonAttention(int arg1, int arg2)
        {
            try
            {
                // Only arg1 is written into the script, which runs in the same frame as the
                // update-button call.
                Chromium.Browser.GetFrame(DecryptString(18808)).ExecuteJavascript(DecryptString(20716) + arg1 + DecryptString(702));
            }
            catch (Exception ex)
            {
                Utils.WriteFormiumLog(DecryptString(20760) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MQ_OnDisplayTip(string text, bool show)
        {
            try
            {
                // The show flag chooses between two script templates. The text is
                // JavaScript-escaped in both branches.
                if (show)
                    ExecuteJavascript(DecryptString(20840) + HttpUtility.JavaScriptStringEncode(text) + DecryptString(20890));
                else
                    ExecuteJavascript(DecryptString(20902) + HttpUtility.JavaScriptStringEncode(text) + DecryptString(8204));
            }
            catch (Exception ex)
            {
                Utils.WriteFormiumLog(DecryptString(20948) + ex.ToString());
            }
        }

        /// <summary>
        /// 网络异常代理
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMsg"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NetWork_NetWorkError(int errorCode, string errorMsg)
        {
            try
            {
                // The balloon tip uses the app title and a fixed resource message with a warning
                // icon, and it stays for 3000 ms.
                int timeout = 3000;
                string title = Resource.Resources.AppTitle;
                trayIcon.ShowBalloonTip(timeout, title, Resource.Resources.NetworkErrorTip, ToolTipIcon.Warning);
            }
            catch (Exception ex)
            {
                Utils.WriteFormiumLog(DecryptString(21014) + ex.ToString());
            }
        }
        #endregion
        #endregion
    }
}
