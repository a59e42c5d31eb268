using System;
using System.Configuration;
using System.Windows.Forms;
using WCClient.Code.Common;

namespace WCClient.Code
{
    /// <summary>
    /// 全局状态与通知：当前选中的会话、历史同步的进度/失败/完成事件、界面线程调用
    /// </summary>
    public static class AppGlobal
    {
        //当前选中------------------------------------------------
        public static string CurrentSelected = string.Empty;
        public static EnumSelectedKind CurrentSelectedKind;
        public static string CurrentSelectedVisitorId = string.Empty;
        public static long CurrentSelectedMsgTicks = 0;
        public static long CurrentSelectedTrackTicks = 0;
        public static long CurrentSelectedSessionTicks = 0;
        public static int IsInputState = 0;

        //历史同步------------------------------------------------
        public static DateTime SyncHistoryMinTime = DateTime.MaxValue;
        public static DateTime SyncHistoryMaxTime = DateTime.MinValue;
        public static DateTime LastSyncCompleteTime = DateTime.MinValue;

        public static event HistorySyncProgressHandler HistorySyncProgress;
        public static event HistorySyncFailHandler HistorySyncFail;
        public static event HistorySyncCompletedHandler HistorySyncCompleted;

        public static void HistoryDownProgress(int percent, string data)
        {
            HistorySyncProgressHandler handler = HistorySyncProgress;
            if (handler != null) handler(percent, data);
        }

        public static void HistoryDownFail(object data)
        {
            HistorySyncFailHandler handler = HistorySyncFail;
            if (handler != null) handler(data);
        }

        public static void HistoryDownCompleted()
        {
            LastSyncCompleteTime = DateTime.Now;
            HistorySyncCompletedHandler handler = HistorySyncCompleted;
            if (handler != null) handler();
        }

        //通知------------------------------------------------
        public static event UntreatedNotifyHandler UntreatedWONotified;
        public static event NetworkErrorHandler NetworkErrorRaised;
        public static event SettingUpdateHandler SettingUpdated;

        /// <summary>未处理工单数变化</summary>
        public static void UntreatedWONotify(int count1, int count2)
        {
            UntreatedNotifyHandler handler = UntreatedWONotified;
            if (handler != null) handler(count1, count2);
        }

        public static void NetworkError(int count, string msg)
        {
            NetworkErrorHandler handler = NetworkErrorRaised;
            if (handler != null) handler(count, msg);
        }

        public static void SettingUpdate(string name, object value)
        {
            SettingUpdateHandler handler = SettingUpdated;
            if (handler != null) handler(name, value);
        }

        /// <summary>
        /// 在主窗口的界面线程上执行；没有窗口时直接执行
        /// </summary>
        public static void UIAction(Action action, object sender, object args)
        {
            Form main = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (main != null && main.IsHandleCreated && main.InvokeRequired)
            {
                main.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// 文本转为脚本中的字符串字面量（带引号、已转义）
        /// </summary>
        public static string DI(string text)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(text);
        }

        /// <summary>
        /// 开发者工具是否可用（程序配置 appSettings 的 DevTools 为 1 时）
        /// </summary>
        public static bool DevToolsEnabled()
        {
            return string.Compare(ConfigurationManager.AppSettings["DevTools"], "1") == 0;
        }

        public static void WriteDebugLog(string message)
        {
            LogHelper.Log(message);
        }

        //提示------------------------------------------------
        public static event DisplayTipHandler TipDisplayed;

        /// <summary>提示文字交给订阅的主窗口显示（show=false 为失败提示）</summary>
        public static void DisplayTip(string tip, bool show)
        {
            DisplayTipHandler handler = TipDisplayed;
            if (handler != null) handler(tip, show);
        }

        //自动分配------------------------------------------------
        public static bool AutoDirect = false;

        public static void SwitchAutoDirect()
        {
            AutoDirect = !AutoDirect;
        }

        public static Models.OperatorItem CurrentOperator { get { return Config.CurrentOperator; } }
    }

    public delegate void DisplayTipHandler(string tip, bool show);

    /// <summary>页面状态通知</summary>
    public static class AppGlobalEvent
    {
        public static event Action PageStatusOff;

        public static void SetPageStatusOff()
        {
            Action handler = PageStatusOff;
            if (handler != null) handler();
        }
    }
}
