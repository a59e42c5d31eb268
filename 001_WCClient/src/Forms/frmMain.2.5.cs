/*
 * Sets up the main window after login. On load it maximizes the form, shows the operator status on
 * the tray icon and in the page, and sets the window and tray titles. It then wires sync,
 * notification, translation and cloud-client events to this form and starts its timers. Each
 * handler turns a notification into a bind(...) call run as JavaScript in the hosted page or its
 * notify frame, and catches and logs its own errors. Startup data loads through an asynchronous
 * delegate, so setup returns before that work finishes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.WeiXin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region 初始化界面

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmMain_Load(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Maximized;
            RefreshOperatorStatus();
            // The title format strings receive three arguments in this order: app name, account
            // ID, operator name.
            this.Text = string.Format(Config.MainTitleFormat, Config.AppName, Config.AccountID, Config.OperatorName);
            string trayText = string.Format(Config.TrayTitleFormat, Config.AppName, Config.AccountID, Config.OperatorName);
            // The tray tooltip is capped at 63 characters, so a 70-character title keeps only its
            // first 63.
            notifyIcon1.Text = trayText.Length > 63 ? trayText.Substring(0, 63) : trayText;
            // This runs last, after the icon and both titles are set.
            LoadMainFromLoginCompleted();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshOperatorStatus()
        {
            LoadOperatorStatus();
        }

        #endregion

        #region 加载加工信息
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadOperatorStatus()
        {
            try
            {
                // The stored login status is cast straight to the enum, so a value matching none
                // of the five named cases falls to the else branch and shows the Online icon.
                Code.EnumOperatorStatus enumType = (Code.EnumOperatorStatus)Config.LoginStatus;

                if (enumType == Code.EnumOperatorStatus.online)
                {
                    notifyIcon1.Icon = Properties.Resources.Online;
                }
                else if (enumType == Code.EnumOperatorStatus.offline)
                {
                    notifyIcon1.Icon = Properties.Resources.Offline;
                }
                else if (enumType == Code.EnumOperatorStatus.leave)
                {
                    notifyIcon1.Icon = Properties.Resources.Leave;
                }
                else if (enumType == Code.EnumOperatorStatus.hide)
                {
                    notifyIcon1.Icon = Properties.Resources.Hide;
                }
                else if (enumType == Code.EnumOperatorStatus.busy)
                {
                    notifyIcon1.Icon = Properties.Resources.Busy;
                }
                else
                {
                    //没有取到则设置为在线
                    notifyIcon1.Icon = Properties.Resources.Online;
                }
                // The page receives the numeric status even when it matched no named case, so the
                // tray can show Online while the page gets the unmatched number.
                ExecuteJavascript("bind(\"loadOperatorStatus\"," + (int)enumType + ")");
            }
            catch (Exception ex)
            {
                Utils.Log("loadOperatorStatus：" + ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// 当用户登陆确认后，开始加载主界面
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadMainFromLoginCompleted()
        {
            try
            {
                // The SynchData object and its two handlers are created only while vFrmLogin is
                // null, so a repeated call does not attach those two again.
                bool _isInitCurrent = (vFrmLogin == null);
                if (_isInitCurrent)
                {
                    vFrmLogin = new SynchData();
                    this.vFrmLogin.SynchDataSuccessful += this.OnSynchDataSuccessful;
                    this.vFrmLogin.SynchDataError += this.Synch_Error;
                }

                tsmiOnline.Text = Language.GetString(Language.KeyConfig.Online);
                tsmiBusy.Text = Language.GetString(Language.KeyConfig.Busy);
                tsmiLeave.Text = Language.GetString(Language.KeyConfig.Leave);
                tsmiOffline.Text = Language.GetString(Language.KeyConfig.Offline);
                tsmiHide.Text = Language.GetString(Language.KeyConfig.Hide);

                NeedAppUpdate();
                NotifyIcon1SafeHandleRun();
                // These sources are reached through their type names, and the handlers attached
                // here belong to this form instance.
                ContactListManager.OnSynchCompleted += OnContactSynchCompleted;
                MessageCacheManager.OnSynchCompleted += OnMessageSynchCompleted;
                Translation.StartTranslate();
                LogRobot_Handler();
                SysShutDown = false;

                NotifyCenter.OnNetworkError += OnNetworkError;
                // The cache gets OnNewMessageNotify as its callback before the NotifyCenter
                // handlers are attached.
                UntreatedNotifyCache.Init(OnNewMessageNotify);
                NotifyCenter.OnUntreatedNotify += OnUntreatedNotify;
                NotifyCenter.OnUnreadNotify += OnUnreadNotify;
                NotifyCenter.OnDisplayTip += OnDisplayTip;
                NotifyCenter.OnSettingUpdate += OnSettingUpdate;
                NotifyCenter.OnIgnoreAllUnread += OnIgnoreAllUnread;
                NotifyCenter.OnSelectVisitorChat += OnSelectVisitorChat;
                Translation.OnTranslateCompleted += OnTranslateCompleted;

                // 120000 ms is a two-minute interval, and the refresh timer below ticks every 500
                // ms, twice a second.
                reConnectTelsaRen.Interval = 120000;
                reConnectTelsaRen.Start();
                timerRefresh.Interval = 500;
                timerRefresh.Start();

                #region 云端登陆

                // Cloud handlers are attached before TryTelsaRenLink and Start, so events raised as
                // soon as the client starts reach this form.
                if (Config.TelsaRenBind)
                {
                    // These subscriptions happen only when Config.TelsaRenBind is set; otherwise
                    // the cloud client is neither wired nor started here.
                    TelsaRenClient.Instance.OnTelsaRenLoginFail += TelsaRenClient_OnTelsaRenLoginFail;
                    TelsaRenClient.Instance.OnTelsaRenLoginSuccess += TelsaRenClient_OnTelsaRenLoginSuccess;
                    TelsaRenClient.Instance.OnTelsaRenContactUpdate += TelsaRenClient_OnTelsaRenContactUpdate;
                    TelsaRenClient.Instance.OnTelsaRenLogout += TelsaRenClient_OnTelsaRenLogout;
                    TelsaRenClient.Instance.OnTelsaRenMsgSent += TelsaRenClient_OnTelsaRenMsgSent;
                    TelsaRenClient.Instance.OnTelsaRenMsgRecved += TelsaRenClient_OnTelsaRenMsgRecved;
                    TelsaRenClient.Instance.OnTelsaRenMsgSentResult += TelsaRenClient_OnTelsaRenMsgSentResult;
                    TelsaRenClient.Instance.OnTelsaRenWXSync += TelsaRenClient_OnTelsaRenWXSync;
                    TelsaRenClient.Instance.OnTelsaRenChatListUpdate += TelsaRenClient_OnTelsaRenChatListUpdate;
                    TelsaRenClient.Instance.OnTelsaRenWXOffline += TelsaRenClient_OnTelsaRenWXOffline;
                    TelsaRenClient.Instance.OnTelsaRenChatUpdate += TelsaRenClient_OnTelsaRenChatUpdate;//腾迅消息

                    Code.WeiXin.TelsaRenClient.TryTelsaRenLink();
                    TelsaRenClient.Instance.Start();
                    LogRobot.Instance.Debug("TelsaRenClient started");
                }

                #endregion

                // Only an AutoUpdate value of exactly 1 starts the check, and the background flag
                // keeps that thread from holding the process open after the form closes.
                bool autoUpdate = Config.UserSetting.AutoUpdate == 1;
                if (autoUpdate)
                {
                    //启动检测服务
                    Thread thread = new Thread(ThreadFunc_CheckUpdate);
                    thread.IsBackground = true;
                    thread.Start();
                }

                HotKeyScreenShot_Reg(false);

                // The login status's string form must equal "online" under a case-sensitive
                // compare, and because of && short-circuiting, GuideJS.CheckForms runs only when
                // it does.
                if (string.Compare(Config.LoginStatus.ToString(), "online") == 0 && GuideJS.CheckForms())
                {
                    ShowGuide();
                }

                // Startup data is requested last, after every handler above is attached.
                BeginLoadStartupData();
            }
            catch (Exception ex)
            {
                // An exception skips every later step, but subscriptions made before it stay
                // attached.
                Utils.Log("LoadMainFromLoginCompleted" + ex.ToString());
            }
        }

        #region 设置更新
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSettingUpdate(string a, object b)
        {
            try
            {
                JObject o = new JObject();
                if (!string.IsNullOrEmpty(a))
                {
                    // With a key, the value is the JSON text of b, so a="Lang" and b="en" give
                    // {"Lang":"\"en\""}, a string holding quoted JSON. A null b gives a JSON null.
                    o[a] = b == null ? null : JsonConvert.SerializeObject(b);
                }
                else
                {
                    // With no key, the whole UserSetting object is serialized under "change".
                    o["change"] = JsonConvert.SerializeObject(Config.UserSetting);
                }

                // Formatting.None keeps the object on one line, so it can be pasted into the
                // script call as a literal.
                ExecuteJavascript("bind(\"settingChanged\"," + o.ToString(Formatting.None) + ")");

            }
            catch (Exception ex)
            {
                Utils.Log("云端推送Hook更新：" + ex.ToString());
            }
        }
        #endregion



        #region 未读操作
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnUnreadNotify(int a)
        {
            try
            {
                // This sends a single count to the main page under the same "UntreatedNotify" name
                // that OnUntreatedNotify uses for an object sent to the notify frame.
                ExecuteJavascript("bind(\"UntreatedNotify\"," + a + ")");
            }
            catch (Exception ex)
            {
                Utils.Log("更新未读消息：" + ex.ToString());
            }
        }
        #endregion

        #region 未读操作
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnUntreatedNotify(int a, int b)
        {
            try
            {
                // With a=2 and b=5, the script is
                // bind("UntreatedNotify",{"mailNums":2,"chatNums":5}), run in the notify frame and
                // not the main page.
                Chromium.Browser.GetFrame(NotifyFrameName).ExecuteJavascript("bind(\"UntreatedNotify\",{\"mailNums\":" + a + ",\"chatNums\":" + b + "})");
            }
            catch (Exception ex)
            {
                Utils.Log("更新未处理消息：" + ex.ToString());
            }
        }
        #endregion        

        #region 未读操作
        /// <param name="a">未读消息</param>
        /// <param name="b">待处理</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnNewMessageNotify(int a, int b)
        {
            try
            {
                // Only the first count, a, reaches the page, and b is not used.
                Chromium.Browser.GetFrame(NotifyFrameName).ExecuteJavascript("bind(\"newMsgNotify\"," + a + ")");
            }
            catch (Exception ex)
            {
                Utils.Log("新消息提醒：" + ex.ToString());
            }
        }
        #endregion

        #region 跳转提醒

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDisplayTip(string msg, bool showAnyWay)
        {
            try
            {
                // JsonConvert.ToString quotes and escapes the message, so it becomes a valid
                // JavaScript string literal, and a null message becomes "". showAnyWay selects
                // onGlobalTips; otherwise onGlobalVaildTips is called.
                if (showAnyWay)
                {
                    ExecuteJavascript("bind(\"onGlobalTips\"," + JsonConvert.ToString(msg ?? string.Empty) + ")");
                }
                else
                {
                    ExecuteJavascript("bind(\"onGlobalVaildTips\"," + JsonConvert.ToString(msg ?? string.Empty) + ")");
                }

            }
            catch (Exception ex)
            {
                Utils.Log("显示详细的操作信息：" + ex.ToString());
            }
        }

        #endregion



        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeginLoadStartupData()
        {
            // LoadStartupData runs off the UI thread through a delegate BeginInvoke with no
            // callback, so this method returns at once and nothing here waits for the load to
            // finish.
            new System.Action(LoadStartupData).BeginInvoke(null, null);
        }

        /// <summary>
        /// 处理云端自己断开的消息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnNetworkError(int statusCode, string message)
        {
            try
            {
                // The balloon is given a 3000 ms timeout, has the app name as its title and uses
                // the localized disconnect text. statusCode and message do not affect what is
                // shown.
                int delayTime = 3000;
                string tipMsg = Config.AppName;
                notifyIcon1.ShowBalloonTip(delayTime, tipMsg, Language.GetString(Language.KeyConfig.ClientDisconnect), ToolTipIcon.Warning);
            }
            catch (Exception ex)
            {
                Utils.Log("处理云端自己断开的消息：" + ex.ToString());
            }
        }
    }
}
