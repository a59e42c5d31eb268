using System;
using System.Data;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // Members the built copies of JsHistoryObject call and no copy declares: the host field (the
    // constructor sets historyForm; the other copies named it CurrentFrmHistory, hostForm, d0Y0GscodD8),
    // the fields of the nested work items, and short helpers written from their callers.
    // Where no copy holds a body (evaluation, voice, the second export's file) the work item only logs
    // that it was called.
    public partial class JsHistoryObject
    {
        private frmHistory historyForm;

        // Hidden-string accessors: answer a placeholder like the other lookups.
        internal static object UJ9vL8dFCSheCtUx7sgR() { return "#UJ9vL8dFCSheCtUx7sgR"; }
        internal static object DZB4qXdF7NqiWlDGIQM3() { return "#DZB4qXdF7NqiWlDGIQM3"; }
        // Short helpers written from their callers.
        internal static object ConcatAll(string[] a) { return string.Concat(a); }
        internal static object ReplaceText(object a, object b, object c) { return ((string)a).Replace((string)b, (string)c); }
        internal static int CountProperties(object a) { return ((JObject)a).Count; }
        internal static void StartHistorySearch(object a, object b) { ((frmHistory)a).BeginSearch((JObject)b); }

        private sealed partial class HistoryFetchState
        {
            public JsHistoryObject owner;
            public JObject data;
            public long sessionid;
        }

        private sealed partial class SessionSyncState
        {
            private static void RunScript(object browser, string script) { ((Chromium.WebBrowser.BrowserCore)browser).ExecuteJavascript(script); }
            private static string ConcatScript(string a, string b, string c) { return a + b + c; }
            private static string GetSuccessArgument() { return "#GetSuccessArgument"; }
            private static int GetAccessWay(HSessionItem item) { return item.accessway; }
            private static object GetVisitorName(HSessionItem item) { return item.appid; }
            private static object GetRemarkName(HSessionItem item) { return item.openid; }
            private static object GetCustomName(CustomItem c) { return c.name; }
            private static long GetCustomId(CustomItem c) { return c.groupid; }
            private static object GetCustomOpenId(CustomItem c) { return c.tags; }
            private static int CompareStrings(string a, string b) { return string.Compare(a, b); }
            private static void HandleVisitor(CustomItem c) { }
        }

        private sealed class HistoryExporter
        {
            public JsHistoryObject Owner;
            public long sessionid;

            internal void BuildAndSendHistory() { Owner.GetTmpSession(sessionid); }
        }

        private sealed partial class ExportTask
        {
            public JsHistoryObject Owner;
            public string filename;
            public DateTime begin;
            public DateTime end;
            public string sql;
            public string order;
        }

        private sealed partial class ExportResult
        {
            internal void dng()
            {
                Task.Owner.historyForm.Chromium.ExecuteJavascript(HistoryFetchState.LookupString(434076) + (success ? "#dng" : AppContextProvider.RuntimeHelper.Ur7GXqiOax()) + HistoryFetchState.LookupString(7358));
            }
        }

        private sealed partial class HistoryExporter2
        {
            public JsHistoryObject Owner;
            public DateTime begin;
            public DateTime end;
            public string sql;
            public string order;
            public string publicfilename;

            internal void ExportHistory()
            {
                ExportState state = new ExportState();
                state.helpers = this;
                state.data = new HistoryData().GetHistoryData(begin, end, sql, order, 60000, 0);
                state.success = state.data != null;
                if (!IsControlDisposed(Owner.historyForm))
                    BeginInvokeOn(Owner.historyForm, new Action(state.RunHistoryScript));
            }
        }

        private sealed class EvaluationContext
        {
            public JsHistoryObject owner;
            public JObject data;
            public string visitorid;
            public long sessionid;
            public int evaluateid;
            public string evaluateremark;

            internal void Apply() { LogHelper.Log("JsHistoryObject evaluation " + sessionid + ": no copy holds this work"); }
        }

        private sealed class SessionContentContext
        {
            public JsHistoryObject owner;
            public long sessionid;
            public string content;

            // LoadHistoryDetail: one session's visitor record in its own window (frmViewHistory), which no copy opens.
            internal void Apply()
            {
                HSessionItem item = new HistoryData().GetHSessionItem(sessionid);
                if (item == null || owner.historyForm.IsDisposed) return;
                owner.historyForm.BeginInvoke(new Action(() => new frmViewHistory { VisitorID = item.visitorid, SessionID = sessionid }.Show(owner.historyForm)));
            }
        }

        private sealed class DataContext
        {
            public JsHistoryObject owner;
            public JObject data;

            internal void Apply() { LogHelper.Log("JsHistoryObject voice: no copy holds this work"); }
        }
    }
}
