/*
 * Gets the main window running and keeps its embedded page in step with events from the rest of
 * the client. The load handler maximizes the form, sets the tray icon from the login status and
 * writes the title and tray text, then InitMain does the rest of the setup. InitMain creates the
 * sync object once, fills the tray menu, starts the data and chat syncs, and registers callbacks
 * for errors, counts, tips, settings, visitor selection and translation. Most of those callbacks
 * turn their arguments into a JavaScript call passed to ExecuteScript. Each step is wrapped in
 * try/catch and logged to ErrorManager, so a failure is recorded rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.WeiXin;
using Net.HtmlUI;
using WCClient.Controller;
using WCClient.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 当打开窗体的时候
        /// </summary>
        private void frmMain_Load(object sender, System.EventArgs e)
        {
            //全屏显示。
            this.WindowState = FormWindowState.Maximized;

            //设置系统的状态
            this.InitOperatorStatus();

            //显示标题
            this.Text = String.Format(Resources.MainTitleFormat, Resources.AppName, WCClient.Code.Config.AccountID, WCClient.Code.Config.OperatorName);
            // NotifyIcon.Text throws once it exceeds 63 characters on .NET Framework, so a long
            // account or operator name is cut to that length.
            string notifyText = String.Format(Resources.NotifyTitleFormat, Resources.AppName, WCClient.Code.Config.AccountID, WCClient.Code.Config.OperatorName);
            // A 70-character string keeps only its first 63 characters; anything at or under the
            // limit is used unchanged.
            this.notifyIcon.Text = notifyText.Length > 63 ? notifyText.Substring(0, 63) : notifyText;

            //初始化并注册事件
            this.InitMain();
        }

        /// <summary>
        /// 发信息前的翻译
        /// </summary>
        /// <param name="state"></param>
        private void TranslateCallback(object state)
        {
            // Saves a message's translation to the cache keyed by MsgID. The first save runs on
            // the calling thread even if the form is gone. The second runs on the UI thread, and
            // only when TranslateSource is non-empty.
            try
            {
                if (state == null)
                    return;
                // The as-cast gives null for any state that is not a MessageItem, so other
                // payloads are ignored. An empty MsgID is ignored too, because MsgID is the only
                // key used to find the cached row.
                MessageItem msg = state as MessageItem;
                if (msg == null || string.IsNullOrEmpty(msg.MsgID))
                {
                    return;
                }
                // The dictionary selects the cached rows whose MsgID matches, and the anonymous
                // object carries the TranslateSource value to write.
                MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>() { { "MsgID", msg.MsgID } }, new { TranslateSource = msg.TranslateSource });
                // BeginInvoke needs a created window handle and throws without one. This check
                // lets a callback that arrives before the form is shown, or after it is closed,
                // stop after the cache write.
                if (this.IsHandleCreated == false || this.IsDisposed == true)
                {
                    return;
                }
                // BeginInvoke queues the lambda on the UI thread and returns at once, so the
                // caller's thread is not held up.
                BeginInvoke(
                    (Action)(() =>
                    {
                        // The form can be disposed between queueing the lambda and running it, so
                        // its state is checked again here.
                        if (this.IsDisposed == true || msg == null)
                        {
                            return;
                        }
                        if (string.IsNullOrEmpty(msg.TranslateSource) == false)
                        {
                            MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>() { { "MsgID", msg.MsgID } }, new { TranslateSource = msg.TranslateSource });
                        }


                    }));
            }
            catch (Exception e)
            {
                // Any exception, including one from the first cache update, is logged under this
                // code and swallowed.
                ErrorManager.AppendException("KcJIAiTTUB", e.ToString());
            }
        }

        //======================================
        //      定义的方法
        //======================================

        /// <summary>
        /// 初始化系统的状态
        /// </summary>
        private void InitOperatorStatus()
        {
            this.SetOperatorStatus();
        }

        /// <summary>
        /// 根据登录状态设置托盘图标并通知页面
        /// </summary>
        private void SetOperatorStatus()
        {
            try
            {
                // The stored integer is cast to the enum without validation. A value that matches
                // no named member falls to the final else and shows the online icon, but its raw
                // number is still sent to the page below.
                EnumOperatorStatus status = (EnumOperatorStatus)Config.LoginStatus;
                if (status == EnumOperatorStatus.online)
                {
                    this.notifyIcon.Icon = Resources.StatusOnline;
                }
                else if (status == EnumOperatorStatus.busy)
                {
                    this.notifyIcon.Icon = Resources.StatusBusy;
                }
                else if (status == EnumOperatorStatus.leave)
                {
                    this.notifyIcon.Icon = Resources.StatusLeave;
                }
                else if (status == EnumOperatorStatus.offline)
                {
                    this.notifyIcon.Icon = Resources.StatusOffline;
                }
                else if (status == EnumOperatorStatus.hide)
                {
                    this.notifyIcon.Icon = Resources.StatusHide;
                }
                else
                {
                    this.notifyIcon.Icon = Resources.StatusOnline;
                }

                // The page gets the numeric value of the enum as its only argument.
                this.ExecuteScript(String.Format("onSetLoginStatus({0})", (int)status), "");
            }
            catch (Exception ex)
            {
                ErrorManager.AppendException("SetOperatorStatus", ex.ToString());
            }
        }

        /// <summary>
        /// 初始化窗体并绑定事件
        /// </summary>
        private void InitMain()
        {
            try
            {
                //同步数据对象
                if (synchData == null)
                {
                    // The null check means the sync object is created and its two handlers
                    // attached only once, even if InitMain runs again.
                    synchData = new WCClient.Code.SynchData();
                    synchData.OnSynchDataSuccess += new OnSynchDataSuccessHandler(this.SynchDataSuccess);
                    synchData.OnSynchDataError += new OnSynchDataErrorHandler(this.SynchDataFailed);
                }

                //托盘菜单文字
                trayMenuItem1.Text = Resources.TrayMenuItem1;
                trayMenuItem2.Text = Resources.TrayMenuItem2;
                trayMenuItem3.Text = Resources.TrayMenuItem3;
                trayMenuItem4.Text = Resources.TrayMenuItem4;
                trayMenuItem5.Text = Resources.TrayMenuItem5;

                // The menu item texts are set before InitTrayMenu runs.
                this.InitTrayMenu();
                this.InitWebView();

                //同步数据处理                 
                this.SynchData(new SynchCompletedHandler(this.SynchDataCompleted));
                // Both syncs are started before the chat queue and settings are loaded.
                this.SynchChat(new SynchCompletedHandler(this.SynchChatCompleted));

                InitChatQueue();
                this.LoadSettings();

                SysShutDown = false;

                //当网络错误
                this.NetworkError(new NetworkErrorHandler(this.NetworkErrorCallback));
                //绑定未处理消息数量改变事件
                this.UntreatedNotify(new UntreatedNotifyHandler(this.AllItemsNotifyCallback));
                //本地存储数量改变事件
                this.CacheNotify(new UntreatedNotifyHandler(this.CacheItemsNotifyCallback));
                //未读消息数改变事件
                this.UnreadNotify(new UnreadNotifyHandler(this.UnreadNotifyCallback));
                //任务更新的回调
                this.DisplayTips(new DisplayTipHandler(this.DisplayTipCallback));
                //设置选项发送更新
                this.SettingUpdate(new SettingUpdateHandler(this.SettingUpdateCallback));
                //全部标记为已读
                this.IgnoreAllUnread(new IgnoreAllUnreadHandler(this.IgnoreAllUnreadCallback));
                //选中的访客的聊天记录
                this.SelectVisitorChat(new SelectVisitorChatHandler(this.OnSelectedVisitorChanged));
                //翻译完成
                this.TranslateCompleted(new TranslateCompletedHandler(this.TranslateCallback));

                // The monitor timer fires every 120000 ms (two minutes) and the refresh timer
                // every 500 ms.
                monitorTimer.Interval = 120000;
                monitorTimer.Start();
                refreshTimer.Interval = 500;
                refreshTimer.Start();

                // The MiYun handlers are attached only when the account is bound. They are
                // registered before MiYunFramework.Start, so they are already in place when it
                // starts raising events.
                if (Config.MiYunBind)
                {
                    //登录失败
                    MiYunFramework.OnMiYunLoginFail += new OnMiYunLoginFailHandler(MiYunLoginFail);
                    MiYunFramework.OnMiYunLoginSuccess += new OnMiYunLoginSuccessHandler(OnMiYunLoginSuccess);
                    MiYunFramework.OnMiYunContactUpdate += new OnMiYunContactUpdateHandler(OnMiYunContactUpdate);
                    MiYunFramework.OnMiYunLogout += new OnMiYunLogoutHandler(MiYunLogout);
                    //绑定米云超时事件
                    MiYunFramework.OnMiYunMsgSent += new OnMiYunMsgSentEventHandler(OnMiYunMsgSent);
                    //绑定消息接收事件
                    MiYunFramework.OnMiYunMsgRecved += new OnMiYunMsgRecvedEventHandler(OnMiYunMsgRecved);
                    //绑定消息发送结果回调
                    MiYunFramework.OnMiYunMsgSentResult += new OnMiYunMsgSentResultEventHandler(OnMiYunMsgSentResult);
                    //绑定微信同步事件
                    MiYunFramework.OnMiYunWXSync += new OnMiYunWXSyncEventHandler(OnMiYunWXSync);
                    //强制加载数据
                    MiYunFramework.OnMiYunChatListUpdate += new OnMiYunChatListUpdateHandler(OnMiYunChatListUpdate);
                    //对方掉线
                    MiYunFramework.OnMiYunWXOffline += new OnMiYunWXOfflineHandler(MiYunWXOffline);
                    //绑定米云聊天更新事件
                    MiYunFramework.OnMiYunChatUpdate += new OnMiYunChatUpdateEventHandler(OnMiYunChatUpdate);

                    InitMiYunData();
                    MiYunFramework.Start();
                    MessageCenter.Instance.Subscribe("");
                }

                // The update check runs only when AutoUpdate is exactly 1. It runs on its own
                // thread so the network check does not block form setup.
                if (Config.UserSetting.AutoUpdate == 1)
                {
                    Thread t = new Thread(new ThreadStart(delegate()
                    {
                        ExcuteCheckUpdate(UpdateCallback);
                    }));
                    // As a background thread it does not keep the process alive after the main
                    // window exits.
                    t.IsBackground = true;
                    t.Start();
                }

                HotKeyScreenShot_Reg(false);

                // The guide is shown only when ClientType equals the empty string and FirstRun
                // converts to true. If the conversion throws, the catch below skips the guide and
                // the startup task.
                if (string.Compare(Config.ClientType, "") == 0 && Convert.ToBoolean(Config.FirstRun))
                {
                    //显示引导
                    this.ShowGuide();
                }

                // This is the last step, so the startup task begins only after every handler above
                // has been registered.
                this.RunStartupTask();
            }
            catch (Exception ex)
            {
                // An exception aborts the remaining steps of InitMain, and anything after the
                // failing line is not registered or started.
                ErrorManager.AppendException("OnLoad", ex.ToString());
            }
        }

        /// <summary>
        /// 显示访客提示
        /// </summary> 
        private void OnSelectedVisitorChanged(String args)
        {
            try
            {
                // The args string is inserted into the script unquoted, so the caller must pass a
                // valid script expression such as JSON.
                this.RGBack(false);
                this.ExecuteScript(
                    String.Format("LoadRightVisitorContent({0})", args)
                    , "");
            }
            catch (Exception ex)
            {
                ErrorManager.AppendException("OnSelectedVisitorChanged", ex.ToString());
            }
        }

        /// <summary>
        /// 全部已读
        /// </summary>
        private void IgnoreAllUnreadCallback()
        {
            try
            {
                this.ExecuteScript("MND2NgiVEFg()", "");
            }
            catch (Exception e)
            {
                ErrorManager.AppendException("frmMain.IgnoreAllUnreadCallBack", e.ToString());
            }
        }
        /// <summary>
        /// 未读消息数改变事件
        /// </summary>
        private void UnreadNotifyCallback(int args)
        {
            try
            {
                // For example, 5 produces UpdateUnreadItemsCount(5).
                this.ExecuteScript(
                    String.Format("UpdateUnreadItemsCount({0})", args), "");
            }
            catch (Exception e)
            {
                ErrorManager.AppendException("frmMain.UnreadNotifyCallback", e.ToString());
            }
        }

        /// <summary>
        /// 本地存储数量切换
        /// </summary>
        private void CacheItemsNotifyCallback(int args, int argse)
        {
            try
            {
                // Both counts are forwarded; for example, (3, 7) produces
                // UpdateCachItemsCount(3,7).
                this.ExecuteScript(
                   String.Format("UpdateCachItemsCount({0},{1})", args, argse), "");
            }
            catch (Exception ex)
            {
                ErrorManager.AppendException("UntreatedNotifyCallback", ex.ToString());
            }
        }

        /// <summary>
        /// 未处理消息数量切换
        /// </summary>
        private void AllItemsNotifyCallback(int args, int argse)
        {
            try
            {
                // Only the first count reaches the page; argse is not used in the script.
                this.ExecuteScript(
                   String.Format("UpdateAllItemsCount({0})", args), "");
            }
            catch (Exception ex)
            {
                ErrorManager.AppendException("UntreatedNotifyCallback", ex.ToString());
            }
        }

        /// <summary>
        /// 显示右下角的消息
        /// </summary>
        private void DisplayTipCallback(string txt, bool bAlert)
        {
            try
            {
                var isAlert = bAlert;
                // Serializing turns the text into a quoted, escaped script string, so quotes or
                // line breaks in the text cannot break the call. Null becomes an empty string; for
                // example, He said "hi" becomes "He said \"hi\"".
                string literal = JsonConvert.SerializeObject(txt ?? string.Empty);
                // A true flag shows a blocking browser alert; false passes the same text to the
                // page's DisplayTips.
                if (isAlert)
                {
                    this.ExecuteScript(
                                                String.Format("alert({0});", literal)
                                                , "");
                }
                else
                {
                    this.ExecuteScript(
                                                String.Format("DisplayTips({0});", literal)
                                                , "");
                }
            }
            catch (Exception ex)
            {
                ErrorManager.AppendException("DisplayTipCallback", ex.ToString());
            }
        }
        /// <summary>
        /// 设置项发生变更
        /// </summary>
        private void SettingUpdateCallback(string key, Object row)
        {
            try
            {
                // Each value is serialized to a JSON string before it is added, so the page
                // receives a string it must parse again. For example, key Sound with row
                // {Enabled:1} gives {"Sound":"{\"Enabled\":1}"}, and a null row gives
                // {"Sound":null}. An empty key sends the whole UserSetting under the key
                // UserSetting.
                JObject setting = new JObject();
                if (string.IsNullOrEmpty(key) == false)
                {
                    setting.Add(key, row == null ? null : JsonConvert.SerializeObject(row));
                }
                else
                {
                    setting.Add("UserSetting", JsonConvert.SerializeObject(Config.UserSetting));
                }
                // Formatting.None keeps the object literal on one line inside the script call.
                this.ExecuteScript("UpdateSetting(" + setting.ToString(Newtonsoft.Json.Formatting.None) + ")", "");
            }
            catch (Exception ex)
            {
                ErrorManager.AppendException("SettingUpdateCallback", ex.ToString());
            }
        }

        /// <summary>
        /// 异步执行启动任务
        /// </summary>
        private void RunStartupTask()
        {
            // The delegate's BeginInvoke runs StartupTask on a thread-pool thread and returns at
            // once. With no callback and no EndInvoke, nothing here waits for the task or sees its
            // result.
            new Action(this.StartupTask).BeginInvoke(null, null);
        }

        /// <summary>
        /// 当网络错误
        /// </summary>
        private void NetworkErrorCallback(int code, string msg)
        {
            try
            {
                // The balloon is requested for 3000 ms and always shows the fixed network-error
                // resource text with a warning icon.
                int timeout = 3000;
                string title = Resources.AppName;
                this.notifyIcon.ShowBalloonTip(timeout, title, Resources.NetworkErrorTip, ToolTipIcon.Warning);
            }
            catch (Exception ex)
            {
                ErrorManager.AppendException("NetworkErrorCallback", ex.ToString());
            }
        }
    }
}
