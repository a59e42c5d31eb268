using System;
using WCClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// Members of JsReportObject that its built files call and no copy declares, written from their callers:
    /// the host window field, small helpers, and the per-call work items the handlers fill and start.
    /// A work item whose body no copy holds only logs that (its report is not named in any copy).
    /// </summary>
    public partial class JsReportObject
    {
        // the report window (set by the constructor)
        private frmReport reportForm;

        private static string LookupString(int id) { return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id); }
        private static string mUc1gxWAOMJIsgCjEZE(int id) { return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id); }
        private static string ConcatTwoStrings(string a, string b) { return a + b; }
        private static void LogMessage(string text) { LogHelper.Log(text); }
        private static JToken GetJObjectValue(JObject obj, string key) { return obj[key]; }
        private static int CheckIntValue(object value) { return CheckData.Check_Int(value); }
        private static string CheckStringValue(object value) { return CheckData.Check_String(value); }
        private static void BeginInvokeAction(Action action, AsyncCallback callback, object state) { action.BeginInvoke(callback, state); }

        // CallbackHandlers' handlers hand their filter on under a hidden event name (172942): no copy says which report that is
        private void EventCallback(string name, string where) { LogHelper.Log("JsReportObject event " + name + " where=" + where + ": no copy names its report"); }

        // PageAppletOverviewStatistics: calls a page function with the given arguments as JSON
        private void ExecuteScriptAsync(string function, params object[] args) { reportForm.ExecuteScriptAsync(function, args); }

        private static class PublicClass
        {
            public static void LogErrorMessage(string text) { LogHelper.Log(text); }
        }

        private static void NoBody(string what, string where) { LogHelper.Log("JsReportObject " + what + " where=" + where + ": no copy holds its body"); }


        // StatisticsReports: its filter goes through the page-list rule of the constructor file
        private string PrepareCondition(string where) { return ResolvePageList(where); }
        // StatisticsReports: one-row source and channel queries; the source row is HistoryData.SourceStatistics GetSourceStatistics,
        // no copy holds a one-row channel query
        private static object GetSourceStatistics2(WCClient.Code.Data.HistoryData data, DateTime begin, DateTime end, string where) { return data.GetSourceStatistics(begin, end, where); }
        private static object GetChannelStatisticsData(WCClient.Code.Data.HistoryData data, DateTime begin, DateTime end, string where) { NoBody("GetChannelStatisticsData", where); return null; }

        // ---- field accessors StatisticsReports calls
        private static int GetAccessWay(StatisticsChannelItem item) { return item.accessway; }
        private static int GetAppletChatCount(StatisticsChannelTotalItem item) { return item.appletchatcount; }
        private static int GetAppletVisitCount(StatisticsChannelTotalItem item) { return item.appletvisitcount; }
        private static int GetChannelMsgCount(StatisticsChannelItem item) { return item.msgcount; }
        private static int GetChannelPageCount(StatisticsChannelItem item) { return item.pagecount; }
        private static int GetChannelVisitCount(StatisticsChannelItem item) { return item.visitcount; }
        private static int GetChannelVisitorCount(StatisticsChannelItem item) { return item.visitorcount; }
        private static int GetChatCountItem(StatisticsChannelItem item) { return item.chatcount; }
        private static int GetChatCountTotal(StatisticsChannelTotalItem item) { return item.chatcount; }
        private static int GetDesktopChatCount(StatisticsChannelTotalItem item) { return item.desktopchatcount; }
        private static int GetDesktopVisitCount(StatisticsChannelTotalItem item) { return item.desktopvisitcount; }
        private static int GetItemBestCount(StatisticsItem item) { return item.bestcount; }
        private static int GetItemChatCount(StatisticsItem item) { return item.chatcount; }
        private static int GetItemGeneralCount(StatisticsItem item) { return item.generalcount; }
        private static int GetItemGoodCount(StatisticsItem item) { return item.goodcount; }
        private static int GetItemInvalidCount(StatisticsItem item) { return item.invalidcount; }
        private static int GetItemMsgCount(StatisticsItem item) { return item.msgcount; }
        private static int GetItemPageCount(StatisticsItem item) { return item.pagecount; }
        private static int GetItemScoreBad(StatisticsItem item) { return item.scorebad; }
        private static int GetItemScoreCount(StatisticsItem item) { return item.scorecount; }
        private static int GetItemScoreGeneral(StatisticsItem item) { return item.scoregeneral; }
        private static int GetItemScoreGood(StatisticsItem item) { return item.scoregood; }
        private static int GetItemValidChat(StatisticsItem item) { return item.validchat; }
        private static int GetItemVisitCount(StatisticsItem item) { return item.visitcount; }
        private static int GetItemVisitorCount(StatisticsItem item) { return item.visitorcount; }
        private static int GetMobileChatCount(StatisticsChannelTotalItem item) { return item.mobilechatcount; }
        private static int GetMobileVisitCount(StatisticsChannelTotalItem item) { return item.mobilevisitcount; }
        private static int GetMpChatCount(StatisticsChannelTotalItem item) { return item.mpchatcount; }
        private static int GetMpVisitCount(StatisticsChannelTotalItem item) { return item.mpvisitcount; }
        private static int GetSubChatCount(StatisticsChannelSubTotalItem item) { return item.chatcount; }
        private static int GetSubMsgCount(StatisticsChannelSubTotalItem item) { return item.msgcount; }
        private static int GetSubPageCount(StatisticsChannelSubTotalItem item) { return item.pagecount; }
        private static int GetSubVisitCount(StatisticsChannelSubTotalItem item) { return item.visitcount; }
        private static int GetSubVisitorCount(StatisticsChannelSubTotalItem item) { return item.visitorcount; }
        private static int GetTotalBestCount(StatisticsTotalItem item) { return item.bestcount; }
        private static int GetTotalChatCount(StatisticsTotalItem item) { return item.chatcount; }
        private static int GetTotalGeneralCount(StatisticsTotalItem item) { return item.generalcount; }
        private static int GetTotalGoodCount(StatisticsTotalItem item) { return item.goodcount; }
        private static int GetTotalInvalidCount(StatisticsTotalItem item) { return item.invalidcount; }
        private static int GetTotalMsgCount(StatisticsTotalItem item) { return item.msgcount; }
        private static int GetTotalPageCount(StatisticsTotalItem item) { return item.pagecount; }
        private static int GetTotalScoreBad(StatisticsTotalItem item) { return item.scorebad; }
        private static int GetTotalScoreCount(StatisticsTotalItem item) { return item.scorecount; }
        private static int GetTotalScoreGeneral(StatisticsTotalItem item) { return item.scoregeneral; }
        private static int GetTotalScoreGood(StatisticsTotalItem item) { return item.scoregood; }
        private static int GetTotalValidChat(StatisticsTotalItem item) { return item.validchat; }
        private static int GetTotalVisitCount(StatisticsTotalItem item) { return item.visitcount; }
        private static int GetTotalVisitorCount(StatisticsTotalItem item) { return item.visitorcount; }
        private static int GetVisitCountItem(StatisticsChannelTotalItem item) { return item.visitcount; }
        private static void SetAccessWay(StatisticsChannelItem item, int value) { item.accessway = value; }
        private static void SetAppletChatCount(StatisticsChannelTotalItem item, int value) { item.appletchatcount = value; }
        private static void SetAppletChatRate(StatisticsChannelTotalItem item, string value) { item.appletchatrate = value; }
        private static void SetAppletVisitCount(StatisticsChannelTotalItem item, int value) { item.appletvisitcount = value; }
        private static void SetAppletVisitRate(StatisticsChannelTotalItem item, string value) { item.appletvisitrate = value; }
        private static void SetChatCountTotal(StatisticsChannelTotalItem item, int value) { item.chatcount = value; }
        private static void SetDesktopChatCount(StatisticsChannelTotalItem item, int value) { item.desktopchatcount = value; }
        private static void SetDesktopChatRate(StatisticsChannelTotalItem item, string value) { item.desktopchatrate = value; }
        private static void SetDesktopVisitCount(StatisticsChannelTotalItem item, int value) { item.desktopvisitcount = value; }
        private static void SetDesktopVisitRate(StatisticsChannelTotalItem item, string value) { item.desktopvisitrate = value; }
        private static void SetItemSource(StatisticsItem item, string value) { item.source = value; }
        private static void SetMobileChatCount(StatisticsChannelTotalItem item, int value) { item.mobilechatcount = value; }
        private static void SetMobileChatRate(StatisticsChannelTotalItem item, string value) { item.mobilechatrate = value; }
        private static void SetMobileVisitCount(StatisticsChannelTotalItem item, int value) { item.mobilevisitcount = value; }
        private static void SetMobileVisitRate(StatisticsChannelTotalItem item, string value) { item.mobilevisitrate = value; }
        private static void SetMpChatCount(StatisticsChannelTotalItem item, int value) { item.mpchatcount = value; }
        private static void SetMpChatRate(StatisticsChannelTotalItem item, string value) { item.mpchatrate = value; }
        private static void SetMpVisitCount(StatisticsChannelTotalItem item, int value) { item.mpvisitcount = value; }
        private static void SetMpVisitRate(StatisticsChannelTotalItem item, string value) { item.mpvisitrate = value; }
        private static void SetSubChatCount(StatisticsChannelSubTotalItem item, int value) { item.chatcount = value; }
        private static void SetSubChatRate(StatisticsChannelSubTotalItem item, string value) { item.chatrate = value; }
        private static void SetSubMsgCount(StatisticsChannelSubTotalItem item, int value) { item.msgcount = value; }
        private static void SetSubPageCount(StatisticsChannelSubTotalItem item, int value) { item.pagecount = value; }
        private static void SetSubVisitCount(StatisticsChannelSubTotalItem item, int value) { item.visitcount = value; }
        private static void SetSubVisitorCount(StatisticsChannelSubTotalItem item, int value) { item.visitorcount = value; }
        private static void SetTotalBestCount(StatisticsTotalItem item, int value) { item.bestcount = value; }
        private static void SetTotalChatCount(StatisticsTotalItem item, int value) { item.chatcount = value; }
        private static void SetTotalChatRate(StatisticsTotalItem item, string value) { item.chatrate = value; }
        private static void SetTotalGeneralCount(StatisticsTotalItem item, int value) { item.generalcount = value; }
        private static void SetTotalGoodCount(StatisticsTotalItem item, int value) { item.goodcount = value; }
        private static void SetTotalInvalidCount(StatisticsTotalItem item, int value) { item.invalidcount = value; }
        private static void SetTotalMsgCount(StatisticsTotalItem item, int value) { item.msgcount = value; }
        private static void SetTotalPageCount(StatisticsTotalItem item, int value) { item.pagecount = value; }
        private static void SetTotalScoreBad(StatisticsTotalItem item, int value) { item.scorebad = value; }
        private static void SetTotalScoreCount(StatisticsTotalItem item, int value) { item.scorecount = value; }
        private static void SetTotalScoreGeneral(StatisticsTotalItem item, int value) { item.scoregeneral = value; }
        private static void SetTotalScoreGood(StatisticsTotalItem item, int value) { item.scoregood = value; }
        private static void SetTotalScoreRate(StatisticsTotalItem item, string value) { item.scorerate = value; }
        private static void SetTotalValidChat(StatisticsTotalItem item, int value) { item.validchat = value; }
        private static void SetTotalValidRate(StatisticsTotalItem item, string value) { item.validrate = value; }
        private static void SetTotalVisitCount(StatisticsTotalItem item, int value) { item.visitcount = value; }
        private static void SetTotalVisitorCount(StatisticsTotalItem item, int value) { item.visitorcount = value; }
        private static void SetVisitCountItem(StatisticsChannelTotalItem item, int value) { item.visitcount = value; }

        // ---- work items of the constructor file's handlers
        private sealed class ReportBuilder
        {
            public JsReportObject Host; public string times, begintime, endtime, ename;
            public void Build() { Host.LoadEvaluateReport(times); }
        }
        private sealed class ReportRange
        {
            public JsReportObject Owner; public string times, begintime, endtime;
            public void BuildReport() { Owner.GetDayReport(times: times); }
        }
        private sealed class QualityReportBuilder
        {
            public JsReportObject Host; public int mode; public string parent, where;
            public void BuildQualityReport() { Host.GetTotalTemplate(mode, where, parent); }
        }

        // ---- ViewHandlers
        private class ModeContext
        {
            public JsReportObject Owner; public int mode; public string parent, where;
            public void Run() { NoBody(GetType().Name + ".Run", where); }
        }
        private sealed class ShowReportContext : ModeContext { }
        private sealed class HideReportContext : ModeContext { }
        private sealed class SetReportModeContext : ModeContext { }
        private sealed class ReportPositionContext : ModeContext { }
        private sealed class ReportDateRangeContext : ModeContext { }
        private sealed class ReportUpdateContext : ModeContext { }
        private sealed class ReportFilter : ModeContext { }
        private sealed class ReportRefreshContext : ModeContext { }
        private sealed class ReportExportContext
        {
            public JsReportObject Owner; public string where;
            public void BuildReport() { NoBody("BuildReport", where); }
        }

        // ---- DisplayHandlers
        private sealed class ReportDisplayContext
        {
            public JsReportObject Owner; public string where;
            public void BuildReport() { NoBody("BuildReport", where); }
        }
        private sealed class ReportRefreshContext3
        {
            public JsReportObject Host; public string where;
            public void BuildReport() { NoBody("BuildReport", where); }
        }
        private sealed class AppraiseReportWorker
        {
            public JsReportObject Host; public string where;
            public void BuildAppraiseReport() { Host.StatisticAppraiseByDay(null, where); }
        }
        private sealed class ReportDeleteContext2
        {
            public JsReportObject Owner; public string where;
            public void BuildServiceReport() { NoBody("BuildServiceReport", where); }
        }
        private sealed class ControlInvokeHelpers
        {
            public JsReportObject Owner; public string where;
            public void BuildStateReport() { NoBody("BuildStateReport", where); }
        }
        private sealed class ReportRenameContext
        {
            public JsReportObject Owner; public string where, name;
            public void BuildStateDetailReport() { NoBody("BuildStateDetailReport", where); }
        }
        private sealed class ReportModeContext
        {
            public JsReportObject Owner; public int mode; public string where;
            public void BuildStatisticsReport() { Owner.BuildStatisticsReport(); }
        }
        private sealed class ReportNavigateContext
        {
            public JsReportObject owner; public int mode; public string parent, where;
            public void BuildVisitReport() { owner.StatisticVisitByDayAndHour(parent, mode, where); }
        }

        // ---- BuildHandlers
        private sealed class ChatReportBuilder
        {
            public JsReportObject owner; public int mode; public string parent, where;
            public void BuildChatReport() { owner.StatisticChats(mode, where, parent); }
        }
        private sealed class ChannelReportBuilder
        {
            public JsReportObject Owner; public string where;
            public void BuildChannelReport() { NoBody("BuildChannelReport", where); }
        }
        private sealed class DomainReportBuilder
        {
            public JsReportObject Owner; public string where;
            public void BuildDomainReport() { NoBody("BuildDomainReport", where); }
        }
        private sealed class ReportExportArgs
        {
            public JsReportObject Owner; public int mode; public string parent, where;
            public void BuildStatisticsReport() { Owner.BuildStatisticsReport(); }
        }
        private sealed class ReportDeleteArgs
        {
            public JsReportObject Owner; public int mode; public string parent, where;
            public void BuildVisitStatistics() { Owner.StatisticVisitByDayAndHour(parent, mode, where); }
        }
    }

    /// <summary>Script calls StatisticsReports and PageAppletOverviewStatistics make on the report window: a page function called with JSON arguments.</summary>
    internal static class ReportScriptExtensions
    {
        public static void ExecuteScriptAsync(this frmReport form, string function, params object[] args)
        {
            form.ExecuteJavascript(args.Length == 0 ? function + ";" : function + "(" + string.Join(",", Array.ConvertAll(args, a => JsonConvert.SerializeObject(a, Formatting.None))) + ");");
        }
        public static ReportScript EvaluateScript(this frmReport form, string name) { return new ReportScript { Form = form, Name = name }; }
    }

    internal sealed class ReportScript
    {
        public frmReport Form; public string Name;
        public ReportScript AsFunction() { return this; }
        public void InvokeAsync(object self, params object[] args) { Form.ExecuteScriptAsync(Name, args); }
    }
}


namespace Localization.Messages
{
    /// <summary>Hidden texts HistoryData.AppraiseVConversationStatistics reads (date formats of the conversation statistics); answered as placeholders.</summary>
    internal static class MessageStrings
    {
        public static string GetNote() { return "#GetNote"; }
        public static string GetSummary() { return "#GetSummary"; }
    }
}
